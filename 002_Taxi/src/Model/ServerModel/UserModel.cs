/*
 * User account state read from JSON, including a list of orders that drives the derived
 * properties. When orders exist, the first one supplies the current status and order ID; without
 * orders the top-level Status is used. A copy constructor duplicates every field, and value
 * equality compares all fields, with orders compared through EqualsAll.
 */
namespace Taxi.Model.ServerModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Extension;
    using JetBrains.Annotations;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public sealed class UserModel : IEquatable<UserModel>
    {
        /// <summary>
        /// Starts as NotSet so a reply without a status still yields a defined value.
        /// </summary>
        [JsonProperty("status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public UserStatus Status { get; set; } = UserStatus.NotSet;
        
        [JsonProperty("debt")]
        public string ClientDebtMessage { get; set; }

        [JsonProperty("serviceMessage")]
        public string ServiceMessage { get; set; }
        
        [JsonProperty("balance")]
        public string UserBalance { get; set; }

        [JsonProperty("hasCard")]
        public bool HasAttachedCard { get; set; }
        
        /// <value>
        /// Returns the ID of the preorder created on the server
        /// </value>
        [JsonProperty("toTimeOrderId")]        
        public string PreorderId { get; set; }
        
        /// <value>
        /// Returns a message with the details of a preorder
        /// </value>
        [JsonProperty("toToTimeMsg")]
        public string PreorderMessage { get; set; }

        [JsonProperty("cardLastDigits")]
        public string AttachedCardLastDigits { get; set; }

        [JsonProperty("orders")]
        public IList<OrderInfo> Orders { get; set; }

        [JsonProperty("hastelegram")]
        public bool HasTelegram { get; set; }

        /// <summary>
        /// Specifies the type of the corporate client (account)
        /// </summary>
        [JsonProperty("korpClient")]
        [JsonConverter(typeof(StringEnumConverter))]
        public CorpClientStatus CorpClientStatus { get; set; }

        [JsonProperty("phone")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// True when any order has ShouldSendUserCoos set; false when Orders is null or empty.
        /// </summary>
        public bool ShouldSendUserCoos => Orders != null && Orders.Any(x => x.ShouldSendUserCoos); 

        /// <summary>
        /// Only the first order counts; later orders never affect the result.
        /// </summary>
        public UserStatus CurrentStatus => Orders?.FirstOrDefault()?.CurrentStatus ?? Status;

        /// <summary>
        /// Null when there are no orders, even though Status may be set.
        /// </summary>
        public string CurrentOrderId => Orders?.FirstOrDefault()?.CurrentOrderId;
        
        /// <summary>
        /// Text test only: any non-empty balance other than exactly "0" counts, so "0.00" and "-5"
        /// also give true.
        /// </summary>
        public bool IsBalancePositive => !string.IsNullOrEmpty(UserBalance) && !UserBalance.Equals("0");

        /// <summary>
        /// Zero for a null list as well as an empty one.
        /// </summary>
        public int OrdersCount => Orders?.Count ?? 0;

        public UserModel()
        {
        }

        /// <summary>
        /// Copies field by field; Orders is assigned by reference, so both users share one list and
        /// changes to it show in each.
        /// </summary>
        public UserModel([NotNull] UserModel user) 
        {
            ClientDebtMessage = user.ClientDebtMessage;
            ServiceMessage = user.ServiceMessage;
            UserBalance = user.UserBalance;
            HasAttachedCard = user.HasAttachedCard;
            PreorderId = user.PreorderId;
            PreorderMessage = user.PreorderMessage;
            AttachedCardLastDigits = user.AttachedCardLastDigits;
            Status = user.Status;
            Orders = user.Orders;
            HasTelegram = user.HasTelegram;
            CorpClientStatus = user.CorpClientStatus;
            PhoneNumber = user.PhoneNumber;
        }

        public override bool Equals(object obj) => Equals(obj as UserModel);

        /// <summary>
        /// A null other gives false; the scalar fields use == and Orders goes through EqualsAll.
        /// </summary>
        public bool Equals(UserModel other)
        {
            return other != null &&
                   Status == other.Status &&
                   ClientDebtMessage == other.ClientDebtMessage &&
                   ServiceMessage == other.ServiceMessage &&
                   UserBalance == other.UserBalance &&
                   HasAttachedCard == other.HasAttachedCard &&
                   PreorderId == other.PreorderId &&
                   PreorderMessage == other.PreorderMessage &&
                   AttachedCardLastDigits == other.AttachedCardLastDigits &&
                   Orders.EqualsAll(other.Orders) &&
                   HasTelegram == other.HasTelegram &&
                   CorpClientStatus == other.CorpClientStatus &&
                   PhoneNumber == other.PhoneNumber;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing in checked
            // builds.
            unchecked
            {
                // Status is not mixed in; equal users still hash alike, since fields left out
                // cannot split them.
                var hashCode = -1531388750;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ClientDebtMessage);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ServiceMessage);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UserBalance);
                hashCode = hashCode * -1521134295 + HasAttachedCard.GetHashCode();
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PreorderId);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PreorderMessage);
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AttachedCardLastDigits);
                // Equals compares the list's elements, so only its length is hashed; equal users
                // get equal hash codes.
                hashCode = hashCode * -1521134295 + (Orders?.Count ?? -1).GetHashCode();
                hashCode = hashCode * -1521134295 + HasTelegram.GetHashCode();
                hashCode = hashCode * -1521134295 + CorpClientStatus.GetHashCode();
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(PhoneNumber);
                return hashCode;
            }
        }
    }
}
