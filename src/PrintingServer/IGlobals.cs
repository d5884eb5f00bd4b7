/*
 * Declares reading and writing untyped object values by string name.
 */
using System;

namespace CardProduction.PrintingServer
{
    public interface IGlobals
    {
        object Get(String name);
        void Set(String name, object value);
    }
}
