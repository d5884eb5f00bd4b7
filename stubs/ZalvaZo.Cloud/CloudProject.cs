// Stand-in for the maker's ZalvaZo.Cloud.BL library (CloudProject): a cloud project kept in a
// local folder: "project" holds the files the server sent (manifest.xml and the card designs),
// "images" the members' photos. The manifest, for example:
//   <Manifest>
//     <Cards><Card ID="Student" File="Student.cdp" /></Cards>
//     <Fields>
//       <Field Source="Member.SSN" Target="SSN" />
//       <Field Source="Member.BirthDate" Target="BirthDate" FieldType="date" />
//       <Field Source="Member.Image" Target="Photo" FieldType="image" />
//     </Fields>
//   </Manifest>
// A field's Source is a path into the PrintDetailsDTO; an image field holds the full path of the
// photo in the images folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using ZalvaZo.Cloud.Protocol;

namespace ZalvaZo.Cloud.BL
{
    public class CloudProject
    {
        private readonly string directory;

        public CloudProject(string directory)
        {
            this.directory = directory;
        }

        public int ID { get; private set; }
        public DateTime LastModified { get; private set; }
        public ProjectManifestXml Manifest { get; private set; }

        public string ManifestFilePath
        {
            get { return Path.Combine(directory, "project", "manifest.xml"); }
        }

        public string ImagesDirPath
        {
            get { return Path.Combine(directory, "images"); }
        }

        /// <summary>
        /// A project sent with its package replaces the local files; one sent without (the local
        /// copy is current) changes nothing.
        /// </summary>
        public void Update(ProjectDTO project)
        {
            if (project == null || project.Package == null)
            {
                return;
            }

            var projectDir = Path.GetDirectoryName(ManifestFilePath);
            if (Directory.Exists(projectDir))
            {
                Directory.Delete(projectDir, true);
            }

            using (var zip = new ZipArchive(new MemoryStream(project.Package)))
            {
                zip.ExtractToDirectory(projectDir);
            }

            using (var stream = File.OpenRead(ManifestFilePath))
            {
                Manifest = (ProjectManifestXml)new XmlSerializer(typeof(ProjectManifestXml)).Deserialize(stream);
            }

            ID = project.ID;
            LastModified = project.LastModified;
        }

        /// <summary>
        /// Writes the member's photo as images/SSN.jpg, or removes it when the member has none.
        /// The photo is the member's whatever the card type.
        /// </summary>
        public void UpdateImage(string cardType, MemberDTO member)
        {
            Directory.CreateDirectory(ImagesDirPath);
            var path = GetImagePath(member);
            if (member.Image != null)
            {
                File.WriteAllBytes(path, member.Image);
            }
            else
            {
                File.Delete(path);
            }
        }

        public CloudCard GetCardByID(string cardType)
        {
            var card = Manifest.Cards.FirstOrDefault(c => c.ID == cardType);
            if (card == null)
            {
                throw new KeyNotFoundException("Cloud project " + ID + " has no card \"" + cardType + "\"");
            }

            return new CloudCard { ID = card.ID, FilePath = Path.Combine(Path.GetDirectoryName(ManifestFilePath), card.File) };
        }

        public string GetTargetColumnName(string source)
        {
            return Manifest.Fields.FirstOrDefault(f => f.Source == source)?.Target;
        }

        /// <summary>
        /// One value per manifest field, by its target column; DBNull where the details have none.
        /// </summary>
        public Dictionary<string, object> MapMember(PrintDetailsDTO printDetails)
        {
            var details = JObject.FromObject(printDetails);
            var record = new Dictionary<string, object>();
            foreach (var field in Manifest.Fields)
            {
                object value;
                if (field.FieldType == "image")
                {
                    var path = GetImagePath(printDetails.Member);
                    value = File.Exists(path) ? path : null;
                }
                else
                {
                    value = (details.SelectToken(field.Source) as JValue)?.Value;
                }

                record[field.Target] = value ?? DBNull.Value;
            }

            return record;
        }

        private string GetImagePath(MemberDTO member)
        {
            return Path.Combine(ImagesDirPath, member.SSN + ".jpg");
        }
    }

    public class CloudCard
    {
        public string ID { get; set; }
        public string FilePath { get; set; }
    }

    [XmlRoot("Manifest")]
    public class ProjectManifestXml
    {
        [XmlArray("Cards"), XmlArrayItem("Card")]
        public List<ProjectCardXml> Cards { get; set; } = new List<ProjectCardXml>();

        [XmlArray("Fields"), XmlArrayItem("Field")]
        public List<ProjectFieldXml> Fields { get; set; } = new List<ProjectFieldXml>();
    }

    public class ProjectCardXml
    {
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string File { get; set; }
    }

    public class ProjectFieldXml
    {
        [XmlAttribute]
        public string Source { get; set; }

        [XmlAttribute]
        public string Target { get; set; }

        /// <summary>
        /// Empty for text, "date" or "image".
        /// </summary>
        [XmlAttribute]
        public string FieldType { get; set; }
    }
}
