// Stand-in for the maker's ZalvaZo.Cloud.Protocol library: the JSON messages exchanged with the
// cloud web server (see stubs/CloudServer for the server side).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalvaZo.Cloud.Protocol
{
    public class ErrorDTO
    {
        public int ErrorCode { get; set; }
        public string InternalMessage { get; set; }
        public string UserMessage { get; set; }
    }

    /// <summary>
    /// What the web server sends to print one member's card.
    /// </summary>
    public class PrintDetailsDTO
    {
        public ProjectDTO Project { get; set; }
        public MemberDTO Member { get; set; }
        public CardDTO Card { get; set; }
    }

    public class ProjectDTO
    {
        public int ID { get; set; }
        public DateTime LastModified { get; set; }

        /// <summary>
        /// The project folder as a zip; only when the client's copy is older than LastModified.
        /// </summary>
        public byte[] Package { get; set; }
    }

    public class MemberDTO
    {
        public string SSN { get; set; }

        /// <summary>
        /// The member's photo, or null.
        /// </summary>
        public byte[] Image { get; set; }

        /// <summary>
        /// The member's other fields (FirstName, BirthDate, ...), by name.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Fields { get; set; }
    }

    public class CardDTO
    {
        public int ID { get; set; }
        public string CardType { get; set; }
    }

    public class UpdateImageRequestDTO
    {
        public byte[] Image { get; set; }
    }

    public class UpdateImageResponseDTO
    {
    }
}
