// Stand-in for the Windows Firewall COM type library (NetFwTypeLib): only the interfaces and enums
// that the assistant's FirewallRuleHelper names, so it compiles. They are plain .NET interfaces, not
// COM imports: nothing implements them here, and the helper's Type.GetTypeFromProgID("HNetCfg.*")
// finds no COM class off Windows, so no firewall rule is ever made by this build.
using System.Collections;

namespace NetFwTypeLib
{
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1
    }

    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2
    }

    public interface INetFwRule
    {
        string Name { get; set; }
        NET_FW_ACTION_ Action { get; set; }
        int Protocol { get; set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        int Profiles { get; set; }
        string LocalPorts { get; set; }
        bool Enabled { get; set; }
    }

    public interface INetFwRule2 : INetFwRule
    {
    }

    public interface INetFwRules : IEnumerable
    {
        void Add(INetFwRule rule);
        void Remove(string name);
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }
}
