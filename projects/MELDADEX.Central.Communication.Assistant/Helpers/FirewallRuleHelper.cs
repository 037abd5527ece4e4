/*
 * Creates or updates an inbound Windows Firewall rule through the firewall COM objects, allowing
 * TCP on the given local ports. UpdateOrReCreateInboundRule changes the ports of a rule found by
 * name, and otherwise falls back to CreateCentralInboundRule, which removes any rule with that
 * name and adds a new one.
 */
using NetFwTypeLib;
using System;
using System.Linq;

namespace MELDADEX.Central.Communication.Assistant.Helpers
{
    public static class FirewallRuleHelper
    {
        public static void CreateCentralInboundRule(string ruleName, string localPorts)
        {

            //create firewall rules
            var netFwPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            // Removing by name first means repeated calls do not pile up several rules with the
            // same name.
            netFwPolicy.Rules.Remove(ruleName);
            var rule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
            rule.Name = ruleName;
            rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            rule.Protocol = 6; //tcp
            rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            // int.MaxValue sets every profile bit, so the rule applies in all firewall profiles.
            rule.Profiles = int.MaxValue;
            rule.LocalPorts = localPorts;
            rule.Enabled = true;

            //add to Policy
            netFwPolicy.Rules.Add(rule);
        }

        public static void UpdateOrReCreateInboundRule(string ruleName, string localPorts)
        {
            var netFwPolicy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
            var existingRule = netFwPolicy.Rules.OfType<INetFwRule2>().FirstOrDefault(x => x.Name == ruleName);

            if (existingRule != null)
            {
                // Only the ports change; the action, protocol, direction and enabled state of the
                // found rule stay as they are.
                existingRule.LocalPorts = localPorts;
            }
            else
            {
                 CreateCentralInboundRule(ruleName,localPorts);
            }


        }


    }



}
