/*
 * Starts the app three times and checks which page it opens as stored state grows: FirstTime at
 * first, then Login once a user and a FirstTime API log are saved, then MenuWeb holding that user
 * once it is marked remembered.
 */
using SyreLin.Host;
using Xunit;

namespace SyreLin.Tests
{
    public class StartTests : Driver
    {
        [Fact]
        public void OpensFirstTimeThenLoginThenMenuWebForARememberedUser()
        {
            Start();
            WaitFor<FirstTime>();

            var user = new User { id = 7, name = "ana", email_address = "ana@farm.test", token = "t", language = "en_US" };
            using (var data = new DataAccess())
            {
                data.InsertUser(user);
            }
            // The startup that follows is expected to reach Login only with both this log entry
            // and the stored user in place.
            new Synchronization().SaveApiLog("FirstTime", "FirstTime", true, string.Empty, 0, 0, string.Empty);
            Start();
            WaitFor<Login>();

            using (var data = new DataAccess())
            {
                data.UpdateRemember(data.GetUser(7));
            }
            Start();
            Assert.Equal("ana@farm.test", Field<User>(WaitFor<MenuWeb>(), "currentUser").email_address);
        }
    }
}
