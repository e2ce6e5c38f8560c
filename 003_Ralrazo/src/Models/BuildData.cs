/*
 * A serialization contract of build and device facts, with every value held as a string. That
 * includes the build number and time, so nothing is parsed or checked here. DataMember names carry
 * spaces and differ from the property names.
 */
using System;
using System.Runtime.Serialization;

namespace Ralrazo.Models
{   
    [DataContract]
    class BuildData
    {
        #region FB App Id

        /// <summary>
        /// The facebook app id
        /// </summary>
        [DataMember(Name = "FB App Id")]
        public string FBAppId { get; set; }

        #endregion

        #region Branch Name

        [DataMember(Name = "Branch Name")]
        public string BranchName { get; set; }

        #endregion

        #region Build Number

        [DataMember(Name = "Build Number")]
        public string BuildNumber { get; set; }

        #endregion

        #region Build Time

        [DataMember(Name = "Build Time")]
        public string BuildTime { get; set; }

        #endregion

        #region Locale

        [DataMember(Name = "Locale")]
        public string Locale { get; set; }

        #endregion

        #region Username

        [DataMember(Name = "Username")]
        public string Username { get; set; }

        #endregion

        #region Device Type

        [DataMember(Name = "Device Type")]
        public string DeviceType { get; set; }

        #endregion

        #region OS Version

        [DataMember(Name = "OS Version")]
        public string OSVersion { get; set; }

        #endregion
    }
}
