using System;
using System.IO;
using System.Linq;
using System.Threading;
using SyreLin.Host;
using Xamarin.Forms;
using Xunit;

namespace SyreLin.Tests
{
    public class SyncTests : Driver
    {
        // The toolbar's sync item, as a user taps it; ends when the sync is over and the label tells how long ago.
        void Sync(MenuWeb web)
        {
            var toolbar = Field<MyToolBarOnline>(web, "myToolBar");
            toolbar.itemSync.Activate();
            // The sync is over only when the flag is down and the running task has completed; this
            // waits up to 60 s.
            Until(() => !App.runSynchronization && Services.Running.IsCompleted, "the synchronization", 60000);
            // The message is built only on failure, so it shows the label's text at that moment.
            Until(() => toolbar.itemSyncLabel.Text.Contains("minutes"), () => "last-sync label, is '" + toolbar.itemSyncLabel.Text + "'", 15000);
            Thread.Sleep(2000); // the app stamps its sync logs 2 s ahead: a user's next edit comes after that
        }

        // A second device: a fresh data folder, logged in as the same account.
        MenuWeb OtherDevice(string email)
        {
            // A new GUID folder gives this device its own local data, apart from every earlier
            // device.
            Program.Register(Server.Url, Path.Combine(Path.GetTempPath(), "syrelin-" + Guid.NewGuid().ToString("N")));
            return LoginAs(email);
        }

        // A paid owner who made, on his device, a herd with animal RP0, then in it animal RP1 with a heat, a weighing and a
        // breeding log, and a rainfall, each batch synchronized (an animal takes its herd's server id, as AnimalNew does).
        string OwnerWithAHerd()
        {
            string owner = NewAccount(paid: true);
            var web = LoginAs(owner);
            var me = CurrentUser;
            using (var data = new DataAccess())
            {
                var north = new Herd { name = "North", active_animals = true, owner_id = me.id, owner_idApp = me.idApp, User = me, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow };
                data.InsertHerd(north);
                // RP0 carries only the herd's local id, because the herd has no server id before
                // the first sync.
                data.InsertAnimal(new Animal { rp_number = "RP0", owner_id = me.id, owner_idApp = me.idApp, herd_idApp = north.idApp, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
            }
            Sync(web);
            DateTime now = DateTime.UtcNow;
            using (var data = new DataAccess())
            {
                var herd = data.GetHerdsApp(me.idApp).Single();
                // After the first sync the herd has its server id, which RP1 takes along with the
                // local one.
                data.InsertAnimal(new Animal { rp_number = "RP1", owner_id = me.id, owner_idApp = me.idApp, herd_id = herd.id, herd_idApp = herd.idApp, updatedAtApp = now, createdAtApp = now });
                data.InsertHeat(new Heat { rp_number = "RP1", owner_id = me.id, owner_idApp = me.idApp, User = me, detected_at = now, updatedAtApp = now, createdAtApp = now });
                data.InsertWeight(new Weighing { rp_number = "RP1", weight = 412, owner_id = me.id, owner_idApp = me.idApp, User = me, dated_at = now, updatedAtApp = now, createdAtApp = now });
                data.InsertBreedingLog(new BreedingLog { current_state = "pregnant", owner_id = me.id, owner_idApp = me.idApp, dated_at = now, updatedAtApp = now, createdAtApp = now });
                data.InsertPrecipitation(new Precipitation { value = 12, owner_id = me.id, owner_idApp = me.idApp, User = me, dated_at = now, updatedAtApp = now, createdAtApp = now });
            }
            Sync(web);
            return owner;
        }

        [Fact]
        public void SyncMyDataNowSendsOfflineRecordsAndBringsThemToAnotherDevice()
        {
            string email = OwnerWithAHerd();
            // A third sync must not duplicate anything already sent, so each Single below fails on
            // a copy.
            Sync((MenuWeb)Top);
            using (var data = new DataAccess()) // after a third sync, each record once, linked by the server's ids
            {
                int mine = CurrentUser.idApp;
                int herd = data.GetHerdsApp(mine).Single().id, rp1 = data.GetAnimalByRpNumber("RP1", mine).id;
                Assert.NotEqual(0, herd);
                // RP0 too must hold the herd's server id, though it was inserted with the local id
                // alone.
                Assert.Equal(new[] { herd, herd }, data.GetAnimalsApp(mine).Select(a => a.herd_id));
                Assert.NotEqual(0, rp1);
                // The heat and the weighing named RP1 only by rp_number, yet must end up linked to
                // its server id.
                Assert.Equal(rp1, data.GetHeatsApp(mine).Single().animal_id);
                Assert.Equal(rp1, data.GetWeightsApp(mine).Single().animal_id);
            }

            var other = OtherDevice(email);
            using (var data = new DataAccess()) // a herd of this device's own first: the owner's herd takes another local id here
                data.InsertHerd(new Herd { name = "Calves", active_animals = true, owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, User = CurrentUser, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
            Sync(other);

            using (var data = new DataAccess())
            {
                int mine = CurrentUser.idApp;
                var north = data.GetHerdsApp(mine).Single(h => h.name == "North");
                // The download order is not fixed, so the numbers are sorted before comparing.
                Assert.Equal(new[] { "RP0", "RP1" }, data.GetAnimalsByHerd(north.idApp).Select(a => a.rp_number).OrderBy(rp => rp));
                Assert.Equal("RP1", data.GetHeatsApp(mine).Single().rp_number);
                Assert.Equal(412, data.GetWeightsApp(mine).Single().weight);
                // DateTime.MinValue takes every breeding log, whatever its update time.
                Assert.Equal("pregnant", data.GetBreedingLogsUpdated(mine, DateTime.MinValue).Single().current_state);
            }
        }

        // The recipient's device: MenuWeb's multi-user item lists the owner by e-mail; a tap opens his farm's menu.
        MenuUserGrant OpenSharedFarm(MenuWeb web, string owner)
        {
            Field<MyToolBarOnline>(web, "myToolBar").itemMultiuser.Activate();
            var list = Field<ListView>(WaitFor<UserGrantIndex>(), "ListUserGrant");
            // Exactly one owner shares with this recipient, so the list has a single cell.
            Assert.Equal(owner, ((TextCell)list.RealizedCells.Single()).Text);
            // Selecting the cell's item stands for the user's tap.
            list.SelectedItem = list.RealizedCells.Single().BindingContext;
            return WaitFor<MenuUserGrant>();
        }

        // The shared farm's Synchronization button; ends when the buttons are enabled again.
        static void SyncSharedFarm(MenuUserGrant menu)
        {
            var button = Field<Button>(menu, "buttonSync");
            button.SendClicked();
            // The button stays disabled while the sync runs.
            Until(() => button.IsEnabled, "the shared farm's synchronization", 60000);
            Thread.Sleep(2000); // as after Sync
        }

        [Fact]
        public void FarmsSharedWithMeDownloadTheOwnersDataAndSendBackAnEdit()
        {
            string owner = OwnerWithAHerd();
            string recipient = NewAccount(paid: false);
            OtherDevice(recipient); // his device knew him before the owner shared: the next login brings the new grants
            Thread.Sleep(3000); // the import log is stamped 2 s ahead, and the server compares whole seconds
            foreach (var feature in new[] { "Herd", "Animal", "Heat", "Precipitation", "AnimalEvent" })
            {
                // Only Heat and Precipitation get the fifth flag set, and these are the two
                // records edited and sent back below.
                Server.Store.Share(owner, recipient, feature, true, feature == "Heat" || feature == "Precipitation", false);
            }
            Enter(StartAtLogin(), recipient); // a new login on his device
            var menu = OpenSharedFarm(WaitFor<MenuWeb>(60000), owner);
            var tiles = Field<Grid>(menu, "gridMain").Children;
            // Single throws unless exactly one tile holds a label with that text.
            int RowOf(string text) => (int)tiles.Single(t => Descendants(t).OfType<Label>().Any(l => l.Text == text)).GetValue(Grid.RowProperty);
            Assert.Equal(RowOf("heats"), RowOf("health events")); // side by side

            SyncSharedFarm(menu);

            // RP0 and RP1.
            Assert.Equal("2 animals", Field<Label>(menu, "labelStackAnimal").Text);
            Tap(menu, "herds");
            Until(() => Top is HerdIndex && Descendants(Top).OfType<Label>().Any(l => l.Text == "North"), "the owner's herd in HerdIndex");
            // Back to the shared farm's menu, whose button is used for the next sync.
            Nav.Navigation.PopAsync();
            // On this device the owner's records are stored under this user's idApp.
            var farm = menu.grantOwnerUser();
            using (var data = new DataAccess())
            {
                var heat = data.GetHeatsApp(farm.idApp).Single();
                heat.comments = "seen by the vet";
                // A fresh updatedAtApp marks the row as changed since the last sync.
                heat.updatedAtApp = DateTime.UtcNow;
                data.UpdateHeat(heat);
                var rain = data.GetPrecipitationsApp(farm.idApp).Single();
                rain.comments = "storm";
                rain.updatedAtApp = DateTime.UtcNow;
                data.UpdatePrecipitation(rain);
            }
            SyncSharedFarm(menu);

            // A fresh device of the owner must receive the recipient's edits.
            Sync(OtherDevice(owner));
            using (var data = new DataAccess())
            {
                Assert.Equal("seen by the vet", data.GetHeatsApp(CurrentUser.idApp).Single().comments);
                Assert.Equal("storm", data.GetPrecipitationsApp(CurrentUser.idApp).Single().comments);
            }
        }

        // An edited animal goes up and comes back still the owner's; its detail follows a weighing on the next download.
        [Fact]
        public void SharedAnimalsStayTheOwnersAndTheirDetailsAreUpdated()
        {
            string owner = OwnerWithAHerd();
            string recipient = NewAccount(paid: false);
            foreach (var feature in new[] { "Herd", "Animal", "Weighing" })
            {
                Server.Store.Share(owner, recipient, feature, true, true, false);
            }
            var menu = OpenSharedFarm(OtherDevice(recipient), owner);
            SyncSharedFarm(menu);
            var farm = menu.grantOwnerUser();
            Animal animal;
            using (var data = new DataAccess())
            {
                animal = data.GetAnimalByRpNumber("RP1", farm.idApp);
                animal.long_name = "Daisy";
                animal.updatedAtApp = DateTime.UtcNow;
                data.UpdateAnimal(animal);
                // The weighing links to RP1 by its server id as well as by rp_number.
                data.InsertWeight(new Weighing { rp_number = "RP1", weight = 455, animal_id = animal.id, owner_id = farm.id, owner_idApp = farm.idApp, User = farm, dated_at = DateTime.UtcNow, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
            }

            string server = Global.server;
            Global.server = "http://127.0.0.1:9"; // the network is lost during one synchronization
            // The sync against a closed port must still re-enable the button and leave the edits
            // pending.
            SyncSharedFarm(menu);
            Global.server = server;
            SyncSharedFarm(menu);
            // A second sync after the recovery, since the detail follows the weighing only on the
            // next download.
            SyncSharedFarm(menu);

            using (var data = new DataAccess())
            {
                // With ?. a missing animal fails as null instead of throwing.
                Assert.Equal("Daisy", data.GetAnimalByRpNumber("RP1", farm.idApp)?.long_name);
                Assert.Equal("455", data.GetAnimalDetail(animal.idApp).detail_last_weight);
            }
            Sync(OtherDevice(owner));
            using (var data = new DataAccess())
            {
                Assert.Equal("Daisy", data.GetAnimalByRpNumber("RP1", CurrentUser.idApp).long_name);
            }
        }

        [Fact]
        public void NotesListOneRowPerFarmAndSendANoteThatIsStoredSyncedAndShown()
        {
            var web = LoginAs(NewAccount(paid: true));
            var me = CurrentUser;
            Farm farm;
            using (var data = new DataAccess()) // the farm's chat has a first note (stored as NoteChat stores one)
            {
                // A new paid account already has a farm.
                farm = data.GetFarmsApp(me.idApp).First();
                data.InsertNote(new Note { content = "first", farm = farm.id, farm_name = farm.name, owner = me.id, owner_idApp = me.idApp, owner_email = me.email_address, createdAtApp = DateTime.Now, updatedAtApp = DateTime.Now, created_at = DateTime.Now, updated_at = DateTime.Now });
            }
            Tap(OpenMenuOffline(web), "notas");
            var farms = Field<ListView>(WaitFor<NoteIndex>(), "listViewNotes");
            Assert.Equal(farm.name, ((TextCell)farms.RealizedCells.Single()).Text);
            farms.SelectedItem = farms.RealizedCells.Single().BindingContext;
            var chat = WaitFor<NoteChat>();

            Type(chat, "entryMessage", "hello");
            Tap(chat, "Send");
            // The entry is cleared once the note has been sent.
            Until(() => Field<Entry>(chat, "entryMessage").Text == string.Empty, "the note sent");

            var shown = Field<ListView>(chat, "listViewNotes").RealizedCells.Cast<TextCell>().Select(c => c.Text);
            // Oldest note first.
            Assert.Equal(new[] { "first", "hello" }, shown);
            using (var data = new DataAccess())
            {
                // A zero id would mean a note never got its server id.
                Assert.All(data.GetMessages(farm.id), note => Assert.NotEqual(0, note.id));
            }
            Nav.Navigation.PopAsync(); // back to the list, the same farm tapped again
            // SelectedItem already holds this farm, so setting it again would change nothing; the
            // tap is raised instead.
            farms.SendItemTapped(farms.RealizedCells.Single().BindingContext);
            // Top != chat requires a new NoteChat page, not the one just closed.
            Until(() => Top is NoteChat && Top != chat, "the chat opened again");
        }
    }
}
