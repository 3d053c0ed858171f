/*
 * One order from the server's JSON, with the status read from its enum name by
 * StringEnumConverter. ShowDriverInfo is derived from the status, and value equality plus a
 * matching hash cover every field, comparing the driver through DriverModel's own equality.
 */
namespace Taxi.Model.ServerModel
{
    using System;
    using System.Collections.Generic;
    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class OrderInfo : IEquatable<OrderInfo>
    {
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public UserStatus CurrentStatus { get; set; }

        [JsonProperty("orderId")]
        public string CurrentOrderId { get; set; }

        [JsonProperty("sendusercoos")]
        public bool ShouldSendUserCoos { get; set; }

        [JsonProperty("sharelink")]
        public string ShareLink { get; set; }

        [JsonProperty("driver")]
        public DriverModel Driver { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// True for any status whose underlying enum value is greater than Search's, false for
        /// Search and anything below it.
        /// </summary>
        public bool ShowDriverInfo => CurrentStatus > UserStatus.Search;

        public override bool Equals(object obj) => Equals(obj as OrderInfo);

        /// <summary>
        /// A null other gives false; Driver is compared with EqualityComparer, so two null drivers
        /// count as equal.
        /// </summary>
        public bool Equals([CanBeNull] OrderInfo other)
        {
            return other != null &&
                   CurrentStatus == other.CurrentStatus &&
                   CurrentOrderId == other.CurrentOrderId &&
                   ShouldSendUserCoos == other.ShouldSendUserCoos &&
                   ShareLink == other.ShareLink && 
                   EqualityComparer<DriverModel>.Default.Equals(Driver, other.Driver) &&
                   ShowDriverInfo == other.ShowDriverInfo &&
                   Comment == other.Comment;
        }

        /// <summary>
        /// Mixes each field Equals checks into the running value, multiplying by the same constant
        /// at each step, so equal orders hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 185554891;
            hashCode = hashCode * -1521134295 + CurrentStatus.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CurrentOrderId);
            hashCode = hashCode * -1521134295 + ShouldSendUserCoos.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ShareLink);
            hashCode = hashCode * -1521134295 + EqualityComparer<DriverModel>.Default.GetHashCode(Driver);
            hashCode = hashCode * -1521134295 + ShowDriverInfo.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Comment);
            return hashCode;
        }
    }
}
