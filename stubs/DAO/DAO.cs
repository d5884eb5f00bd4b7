// Stand-in for Microsoft DAO (the Access database engine's COM library), which Windows alone has:
// the types the program names, and an engine that says it is not there.
using System;
using System.Collections.Generic;

namespace DAO
{
    public interface _DBEngine
    {
        Database OpenDatabase(string name);
    }

    public class Database
    {
        public List<TableDef> TableDefs { get; } = new List<TableDef>();
    }

    public class TableDef
    {
        public string Name { get; set; }
        public List<Field> Fields { get; } = new List<Field>();
    }

    public class Field
    {
        public string Name { get; set; }
        public int Attributes { get; set; }
    }

    public class DBEngineClass : _DBEngine
    {
        public Database OpenDatabase(string name)
        {
            throw new PlatformNotSupportedException("DAO is not available on this platform");
        }
    }
}

namespace Microsoft.Office.Interop.Access.Dao
{
    public interface DBEngine : DAO._DBEngine
    {
    }
}
