using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DisplayBoardServer.Licensing.AsymmetricLicense {
    /// <summary>
    /// Represents the content of a license
    /// </summary>
    public class LicenseContent {
        /// <summary>
        /// Gets or sets the organisation of the license
        /// </summary>
        public string Organisation { get; set; }

        /// <summary>
        /// Gets or sets the contact person name
        /// </summary>
        public string Maincontact { get; set; }

        /// <summary>
        /// Gets or sets the valid date of the license
        /// </summary>
        public System.DateTime ValidDate { get; set; }

        /// <summary>
        /// Gets or sets the email of the contact person
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the country of the organisation
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Gets or sets the governing body of the license
        /// </summary>
        public string GoverningBody { get; set; }

        /// <summary>
        /// Gets or sets the list of enabled modules
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
        public List<NorririoModule> Modules { get; set; }

        /// <summary>
        /// Gets or sets the license version
        /// </summary>
        public int LicenseVersion { get; set; }
    }
}
