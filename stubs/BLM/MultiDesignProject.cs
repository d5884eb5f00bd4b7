// Stand-in for the maker's BLM library: a multi-design project (.mds), which maps each record to
// one of several card designs (.cdp), by a column's value (Simple) or by the age computed from a
// date column (AgeBased). The file is plain XML:
// <MultiDesignProject Mode="Simple|AgeBased" PrimaryProject="name" Column="col" DateColumn="col"
//     CardNameColumn="col" OverwritePrinter="" OverwriteColumn=""
//     UsePrimaryProjectPrinter="true" UsePrimaryProjectUpdatePrintColumnName="true">
//   <Project Name="name" File="design.cdp" Value="column value" MinAge="0" MaxAge="17" CardName="..." />
// </MultiDesignProject>
// Design file paths are relative to the .mds file's folder.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BLM
{
    public enum MappingMode
    {
        Simple,
        AgeBased,
        /// <summary>The age-based split under the name the card-name stamping uses.</summary>
        ColumnSplit = AgeBased,
    }

    public class MappedProject
    {
        public string Name { get; set; }
        public string FilePath { get; set; }
    }

    public class SimpleMappedProject
    {
        public string COLUMN_VALUE { get; set; }
        public string PROJECT_NAME { get; set; }
        public string FILE_PATH { get; set; }
    }

    public class AgeMappedProject
    {
        public string ProjectName { get; set; }
        public string CardName { get; set; }
        public int MinAge { get; set; }
        public int MaxAge { get; set; }
    }

    public class AgeMapping
    {
        public string DateColumn { get; set; }
        public string CardNameColumn { get; set; }
    }

    /// <summary>The mapping as the file states it.</summary>
    public class MultiDesignXml
    {
        public string Column { get; set; }
        public List<SimpleMappedProject> SimpleMapping { get; } = new List<SimpleMappedProject>();
        public AgeMapping AgeMapping { get; } = new AgeMapping();
        public bool USE_PRIMARY_PROJECT_PRINTER { get; set; }
        public bool USE_PRIMARY_PROJECT_UPDATEPRINT_COLUMNNAME { get; set; }
    }

    public class MultiDesignProject
    {
        private readonly List<MappedProject> projects = new List<MappedProject>();
        private string primaryProject;

        public MappingMode Mode { get; private set; }
        public string OverwritePrinter { get; private set; }
        public string OverwriteColumn { get; private set; }
        public MultiDesignXml Xml { get; } = new MultiDesignXml();
        public List<AgeMappedProject> AgeMappedProjects { get; } = new List<AgeMappedProject>();

        public string[] ProjectsNames => projects.Select(p => p.Name).ToArray();
        public string[] ProjectsFiles => projects.Select(p => p.FilePath).ToArray();

        public void Open(string path)
        {
            XElement root = XDocument.Load(path).Root;
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            string Attr(XElement e, string name) => (string)e.Attribute(name) ?? "";

            Mode = (MappingMode)Enum.Parse(typeof(MappingMode), Attr(root, "Mode"));
            primaryProject = Attr(root, "PrimaryProject");
            OverwritePrinter = Attr(root, "OverwritePrinter");
            OverwriteColumn = Attr(root, "OverwriteColumn");
            Xml.Column = Attr(root, "Column");
            Xml.AgeMapping.DateColumn = Attr(root, "DateColumn");
            Xml.AgeMapping.CardNameColumn = Attr(root, "CardNameColumn");
            Xml.USE_PRIMARY_PROJECT_PRINTER = (bool?)root.Attribute("UsePrimaryProjectPrinter") ?? true;
            Xml.USE_PRIMARY_PROJECT_UPDATEPRINT_COLUMNNAME = (bool?)root.Attribute("UsePrimaryProjectUpdatePrintColumnName") ?? true;

            foreach (XElement p in root.Elements("Project"))
            {
                var project = new MappedProject { Name = Attr(p, "Name"), FilePath = Path.Combine(folder, Attr(p, "File")) };
                projects.Add(project);
                if (Mode == MappingMode.AgeBased)
                {
                    AgeMappedProjects.Add(new AgeMappedProject
                    {
                        ProjectName = project.Name,
                        CardName = Attr(p, "CardName"),
                        MinAge = (int?)p.Attribute("MinAge") ?? 0,
                        MaxAge = (int?)p.Attribute("MaxAge") ?? int.MaxValue,
                    });
                }
                else
                {
                    Xml.SimpleMapping.Add(new SimpleMappedProject { COLUMN_VALUE = Attr(p, "Value"), PROJECT_NAME = project.Name, FILE_PATH = project.FilePath });
                }
            }
            if (projects.Count == 0)
            {
                throw new InvalidDataException("The multi design project maps no design: " + path);
            }
        }

        public MappedProject GetProjectByName(string name)
        {
            return projects.FirstOrDefault(p => p.Name == name) ?? throw new ArgumentException("No design named " + name);
        }

        /// <summary>The design named primary, else the first.</summary>
        public string GetPrimaryProjectPath()
        {
            return (projects.FirstOrDefault(p => p.Name == primaryProject) ?? projects[0]).FilePath;
        }

        /// <summary>The age in whole years on the given day of someone born on another.</summary>
        public static int AgeOn(DateTime birthDate, DateTime day)
        {
            int age = day.Year - birthDate.Year;
            if (day.Month < birthDate.Month || (day.Month == birthDate.Month && day.Day < birthDate.Day)) age--;
            return age;
        }

        /// <summary>The name of the design a record maps to, or null when it maps to none.</summary>
        public string FindMappedProject(Dictionary<string, object> row)
        {
            if (Mode == MappingMode.AgeBased)
            {
                if (!row.TryGetValue(Xml.AgeMapping.DateColumn, out object value) || !(value is DateTime || DateTime.TryParse(Convert.ToString(value), out _)))
                {
                    return null;
                }
                int age = AgeOn(Convert.ToDateTime(value), DateTime.Today);
                return AgeMappedProjects.FirstOrDefault(p => age >= p.MinAge && age <= p.MaxAge)?.ProjectName;
            }
            string key = row.TryGetValue(Xml.Column, out object v) ? Convert.ToString(v) : null;
            return Xml.SimpleMapping.FirstOrDefault(p => p.COLUMN_VALUE == key)?.PROJECT_NAME;
        }

        /// <summary>Whether a record maps to one of the designs.</summary>
        public bool IsValidDiscriminator(DataRow row)
        {
            return FindMappedProject(row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c])) != null;
        }
    }
}
