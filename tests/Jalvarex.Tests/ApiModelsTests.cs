/*
 * Checks the rules of the UserInfo model that the jobs read from server answers. The first test
 * deserializes server JSON with Newtonsoft.Json: an empty object given for Phone, and a Claims
 * array that turns into one string. The second test checks that HasValidSubscription depends on
 * whether the subscription's DateEnd has passed. The third test starts from a full profile and
 * changes one field at a time to see IsCompleteForBeneficiary turn false.
 */
using System;
using Jalvarex.ApiModels.Entities;
using Newtonsoft.Json;
using Xunit;

namespace Jalvarex.Tests
{
    // The rules of the API models that the jobs read from the server's answers.
    public class ApiModelsTests
    {
        [Fact]
        public void UserInfoFromServerJsonAppliesTheDrupalFixes()
        {
            // The Claims array ["distributor","beta"] is expected to be stored as the single
            // string "distributor;beta".
            var user = JsonConvert.DeserializeObject<UserInfo>(
                "{\"FirstName\":\"Ana\",\"Phone\":{},\"Claims\":[\"distributor\",\"beta\"]}");
            Assert.Equal("Ana", user.FirstName);
            Assert.Null(user.Phone);
            Assert.Equal("distributor;beta", user.Claims);

            // A Phone sent as a plain string is kept as it is, and an empty Claims array gives
            // null rather than an empty string.
            user = JsonConvert.DeserializeObject<UserInfo>("{\"Phone\":\"+33612345678\",\"Claims\":[]}");
            Assert.Equal("+33612345678", user.Phone);
            Assert.Null(user.Claims);
        }

        [Fact]
        public void SubscriptionIsValidOnlyUntilItsEndDate()
        {
            // A user with no Subscription at all is not valid, and neither is one whose DateEnd
            // was a day ago.
            var user = new UserInfo();
            Assert.False(user.HasValidSubscription);
            user.Subscription = new SubscriptionInfo { DateEnd = DateTimeOffset.Now.AddDays(-1) };
            Assert.False(user.HasValidSubscription);
            user.Subscription = new SubscriptionInfo { DateEnd = DateTimeOffset.Now.AddDays(1) };
            Assert.True(user.HasValidSubscription);
        }

        [Fact]
        public void BeneficiaryNeedsIdentityPhoneAndVehicle()
        {
            var user = new UserInfo
            {
                FirstName = "Ana", LastName = "Lima", Email = "ana@example.com", Phone = "+33612345678",
                VehiculeInfo = new VehiculeInfo { Plate = "AB-123-CD", Brand = "Honda", Model = "CB500", VehiculeType = VehiculeTypeWheels.TwoWheels }
            };
            Assert.True(user.IsCompleteForBeneficiary);
            // Each of these changes is made on an otherwise complete profile, so it alone must
            // make the profile incomplete. An Unknown vehicle type fails the check, and so does a
            // phone of only whitespace.
            user.VehiculeInfo.VehiculeType = VehiculeTypeWheels.Unknown;
            Assert.False(user.IsCompleteForBeneficiary);
            user.VehiculeInfo.VehiculeType = VehiculeTypeWheels.TwoWheels;
            user.Phone = " ";
            Assert.False(user.IsCompleteForBeneficiary);
        }
    }
}
