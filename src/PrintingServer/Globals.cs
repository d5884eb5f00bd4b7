/*
 * In-memory name-to-object store that serves as both IGlobals and IVariableProvider, so values
 * written with Set are what FindVariable later reports.
 */
using System.Collections.Generic;
using ZalvaZo.Common.Variables;

namespace CardProduction.PrintingServer
{
    public class Globals : IGlobals, IVariableProvider
    {
        private Dictionary<string, object> vars;

        public Globals()
        {
            this.vars = new Dictionary<string, object>();
        }

        VariablePair IVariableProvider.FindVariable(string name)
        {
            object val;

            // An unknown name yields null here, while Get throws KeyNotFoundException for it.
            if (!this.vars.TryGetValue(name, out val))
            {
                return null;
            }

            return new VariablePair
            {
                Name = name,
                Value = val
            };
        }

        public object Get(string name)
        {
            return this.vars[name];
        }

        public void Set(string name, object value)
        {
            // The indexer overwrites an existing name instead of rejecting the duplicate.
            this.vars[name] = value;
        }
    }
}
