/*
 * Caches one validation rule instance per rule type: the first GetRule call for a type resolves
 * the rule from ServiceProvider, and later calls return that same object.
 */
using MELDADEX.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace MELDADEX.Central.Communication.Assistant.Helpers
{
    public static class ValidationHelper
    {
        static Dictionary<Type, ValidationRule> rules = new();
        public static ValidationRule GetRule<TRule>() where TRule:ValidationRule
        {
            var key = typeof(TRule);
            if (!rules.ContainsKey(key))
            {
                rules.Add(key, (ValidationRule)ServiceProvider.Instance.GetService<TRule>());
            }
            return rules[key];
        }

        


    }
}
