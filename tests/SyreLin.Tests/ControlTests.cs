/*
 * Drives the milk-control, control-record and rainfall pages from Driver's Farm, herd South with
 * S1 and herd North with N1 and N2. NewControl creates a milking on AnimalControlIndex and opens
 * it. NewRecord adds one cow's liters from that milking's tile and returns to the same
 * AnimalControlShow. The tests check row text, labels, paging and the alerts for empty pickers or
 * values that are no number, then read the stored values back through DataAccess. The last test
 * syncs an owner's rainfall, shares it read-only with a second account and checks that the second
 * account cannot edit it.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace SyreLin.Tests
{
    // Milk controls, their records, and rainfall of the paid tier, from the MenuOffline tiles.
    public class ControlTests : Driver
    {
        // New milking from the index, then opens it: ends on its AnimalControlShow.
        AnimalControlShow NewControl(AnimalControlIndex index, string name)
        {
            Click(index, "buttonNewAnimalControl");
            var form = WaitFor<AnimalControlNew>();
            Type(form, "entryName", name);
            // Saving pops back to the same index instance, whose list is then read.
            Click(form, "buttonSave");
            WaitFor<AnimalControlIndex>();
            var list = Field<ListView>(index, "listViewAnimalControls");
            // The milking is found by name with Single, so names must be unique among the listed
            // milkings.
            list.SendItemTapped(list.RealizedCells.Select(c => c.BindingContext).Single(c => ((AnimalControl)c).name == name));
            return WaitFor<AnimalControlShow>();
        }

        // One cow's values for this control, from the control's tile; herd is the picker's index or -1.
        void NewRecord(AnimalControlShow show, string rp, string liters, int herd = -1)
        {
            Tap(show, "Create milking detail record");
            var form = WaitFor<ControlDetailNew>();
            Type(form, "entryAnimal", rp);
            Type(form, "entryTotalValue", liters);
            // -1 leaves the herd picker with no selection, so the record is saved without a herd.
            Field<Picker>(form, "pickerHerd").SelectedIndex = herd;
            Click(form, "buttonSave");
            // Same asserts the save returns to the very show page it started from, so callers can
            // keep using it.
            Assert.Same(show, WaitFor<AnimalControlShow>());
        }

        [Fact]
        public void MilkControlsListTheirOwnCountTotalAndAverageAndAreEdited()
        {
            // ControlTests has no Farm of its own, so this is Driver's two-herd farm.
            Tap(Farm(), "milkings");
            var index = WaitFor<AnimalControlIndex>();
            var morning = NewControl(index, "Morning");
            NewRecord(morning, "N1", "20");
            NewRecord(morning, "N2", "30");
            // Pops the Morning card, back to the index that NewControl's WaitFor then finds.
            Nav.PopAsync();
            NewRecord(NewControl(WaitFor<AnimalControlIndex>(), "Evening"), "S1", "10");
            Nav.PopAsync();
            WaitFor<AnimalControlIndex>();
            Assert.False(Field<Label>(index, "labelEmpty").IsVisible);

            var controls = Field<ListView>(index, "listViewAnimalControls");
            // Rows are sorted by text, so Evening comes before Morning.
            var rows = controls.RealizedCells.Select(Row).OrderBy(r => r).ToList();
            Assert.Matches("^Evening .* 1 animals 10 lts. 10 average$", rows[0]);
            // Morning's numbers: 20 + 30 = 50 liters over 2 animals, giving an average of 25;
            // Evening's single record of 10 gives 10 and 10.
            Assert.Matches("^Morning .* 2 animals 50 lts. 25 average$", rows[1]);

            controls.SendItemTapped(controls.RealizedCells.Select(c => c.BindingContext).Single(c => ((AnimalControl)c).name == "Morning"));
            var show = WaitFor<AnimalControlShow>();
            Assert.Equal(("2", "50", "25"), (Field<Label>(show, "labelAnimalsValue").Text, Field<Label>(show, "labelTotalValue").Text, Field<Label>(show, "labelAverageValue").Text));
            Tap(show, "Edit");
            var edit = WaitFor<AnimalControlEdit>();
            Assert.Equal("Morning", Field<Entry>(edit, "entryName").Text);
            Type(edit, "entryName", "Morning milking");
            Click(edit, "buttonSave");
            Assert.Same(show, WaitFor<AnimalControlShow>());
            // The card's title shows the edited name on return.
            Assert.Equal("Morning milking", Field<Label>(show, "labelTitle").Text);
            // Deleting the unsynced Evening control takes its record only.
            var all = controls.RealizedCells.Select(c => (AnimalControl)c.BindingContext).ToList();
            using (var data = new DataAccess())
            {
                data.DeleteAnimalControl(all.Single(c => c.name == "Evening"));
                // After Evening is deleted, Morning still sums 50 and Evening sums 0, so only
                // Evening's record went.
                Assert.Equal((50.0, 0.0), (data.GetSumLtsAnimalControl(all.Single(c => c.name.StartsWith("Morning")).idApp, 0), data.GetSumLtsAnimalControl(all.Single(c => c.name == "Evening").idApp, 0)));
            }
        }

        [Fact]
        public void MilkControlsAreListedTwentyAPage()
        {
            var menu = Farm();
            using (var data = new DataAccess())
                for (int day = 2; day < 21; day++)
                    data.InsertAnimalControl(new AnimalControl { name = "Day " + day, date = DateTime.Today.AddDays(-day), owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, User = CurrentUser, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
            Tap(menu, "milkings");
            var index = WaitFor<AnimalControlIndex>();
            // Nineteen fit on one page, so next is hidden.
            Assert.False(Field<Button>(index, "buttonNext").IsVisible);
            // Day 1 and Day 0 are added through the form, making 21.
            foreach (int day in new[] { 1, 0 })
            {
                Click(index, "buttonNewAnimalControl");
                var form = WaitFor<AnimalControlNew>();
                Type(form, "entryName", "Day " + day);
                Field<DatePicker>(form, "entryDate").Date = DateTime.Today.AddDays(-day);
                Click(form, "buttonSave");
                WaitFor<AnimalControlIndex>();
            }
            var list = Field<ListView>(index, "listViewAnimalControls");
            // 21 milkings give a first page of 20 with next shown and back hidden.
            Assert.Equal((20, true, false), (list.RealizedCells.Count, Field<Button>(index, "buttonNext").IsVisible, Field<Button>(index, "buttonBack").IsVisible));
            Click(index, "buttonNext");
            // The page after holds the single remaining, oldest milking, Day 20, so the list runs
            // newest first.
            Assert.Equal("Day 20", ((AnimalControl)list.RealizedCells.Single().BindingContext).name);
            Assert.Equal((false, true), (Field<Button>(index, "buttonNext").IsVisible, Field<Button>(index, "buttonBack").IsVisible));
            Click(index, "buttonBack");
            // Back on page one, the newest, Day 0, leads.
            Assert.Equal("Day 0", ((AnimalControl)list.RealizedCells.First().BindingContext).name);
        }

        [Fact]
        public void ControlRecordIsListedAndEditedKeepingItsHerd()
        {
            var menu = Farm();
            Tap(menu, "milkings");
            var show = NewControl(WaitFor<AnimalControlIndex>(), "Morning");
            Tap(show, "Create milking detail record");
            var form = WaitFor<ControlDetailNew>();
            Type(form, "entryAnimal", "N1");
            Type(form, "entryValue1", "twenty");
            Click(form, "buttonSave");
            // The alert names the field, here the first milking's value, and the form stays open.
            WaitForAlert("Milking 1 is not a number");
            Assert.Same(form, Top);
            // Pops the refused form so the record is entered afresh through NewRecord.
            Nav.PopAsync();
            // Herd index 1 must be North, the second herd Farm inserts, as the herd label below
            // confirms.
            NewRecord(show, "N1", "20", herd: 1);
            Tap(show, "Milking details");
            var records = Field<ListView>(WaitFor<AnimalControlAnimals>(), "listViewControlDetails");
            var record = (ControlDetail)records.RealizedCells.Single().BindingContext;
            Assert.Contains("N1", Row(records.RealizedCells.Single()));

            records.SendItemTapped(record);
            var detail = WaitFor<ControlDetailShow>();
            Assert.Equal("North", Field<Label>(detail, "labelHerdValue").Text);
            Click(detail, "buttonEdit");
            Type(detail, "entryTotalValue", "twenty-two");
            Click(detail, "buttonSave");
            // As with the new form, text that is no number raises an alert and the edit stays
            // open.
            WaitForAlert("Total Value is not a number");
            Type(detail, "entryTotalValue", "22");
            Click(detail, "buttonSave");
            Until(() => Field<Label>(detail, "labelTotalValueValue").Text == "22", "the saved total");
            using (var data = new DataAccess())
            {
                var saved = data.GetControlDetailApp(record.idApp);
                // The edited total is stored, and herd_id still leads to North.
                Assert.Equal((22f, "North"), (saved.total_value, data.getHerdApp(saved.herd_id).name));
            }
            // A record saved with no herd keeps none when another value is edited.
            Nav.PopAsync();
            // Two pops leave the detail and the record list, back on the milking's card.
            Nav.PopAsync();
            NewRecord(show, "S1", "5");
            Tap(show, "Milking details");
            records = Field<ListView>(WaitFor<AnimalControlAnimals>(), "listViewControlDetails");
            var loose = records.RealizedCells.Select(c => (ControlDetail)c.BindingContext).Single(c => c.basic_rp_number == "S1");
            records.SendItemTapped(loose);
            detail = WaitFor<ControlDetailShow>();
            Click(detail, "buttonEdit");
            Type(detail, "entryTotalValue", "6");
            Click(detail, "buttonSave");
            // The herdless record keeps herd_id 0 after another value is edited.
            using (var data = new DataAccess()) Assert.Equal((6f, 0), (data.GetControlDetailApp(loose.idApp).total_value, data.GetControlDetailApp(loose.idApp).herd_id));
            // The first sync's one-time purge keeps the record the server never had, and sends it.
            Sync(menu);
            // After the sync the record has a nonzero server id; ?. and ?? 0 turn a record that is
            // gone into a failed check rather than an exception.
            using (var data = new DataAccess()) Assert.NotEqual(0, data.GetControlDetailApp(record.idApp)?.id ?? 0);
            // N2's last production is its own record of the last control, not the control's total.
            using (var data = new DataAccess())
            {
                var control = data.getAnimalControlApp(record.animal_control_idApp);
                var n2 = data.GetAnimalByRpNumber("N2", CurrentUser.idApp);
                // N2 gets a record of 30 in the synced milking, which also holds N1's 22.
                data.InsertControlDetail(new ControlDetail { animal_control_id = control.id, animal_control_idApp = control.idApp, animal_id = n2.id, basic_rp_number = "N2", total_value = 30, owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp });
                // n2 was fetched before the insert, so this passes only if lastProduction is
                // worked out when read.
                Assert.Equal(30.0, n2.lastProduction);
            }
        }

        [Fact]
        public void RainfallIsRecordedTotalledListedAndEditedKeepingItsDate()
        {
            Tap(Farm(), "precipitations");
            var index = WaitFor<PrecipitationIndex>();
            Click(index, "buttonNew");
            var form = WaitFor<PrecipitationNew>();
            // Saving with nothing chosen raises Type first, then Unit once a type is set.
            Click(form, "buttonSave");
            WaitForAlert("Type is empty");
            Field<Picker>(form, "pickerType").SelectedIndex = 0;
            Click(form, "buttonSave");
            WaitForAlert("Unit is empty");
            Field<Picker>(form, "pickerUnit").SelectedIndex = 0;
            Type(form, "entryValue", "twelve");
            Click(form, "buttonSave");
            // A value that is no number raises an alert quoting the text, and the form stays open.
            WaitForAlert("'twelve'");
            Assert.Same(form, Top);
            Type(form, "entryValue", "12");
            // Dated 20 days back, so it falls inside the last 30 days but outside the last 15.
            Field<DatePicker>(form, "pickerDate").Date = DateTime.Today.AddDays(-20);
            Click(form, "buttonSave");
            WaitFor<PrecipitationIndex>();
            Click(index, "buttonNew");
            form = WaitFor<PrecipitationNew>();
            // Type index 1 is not "rain", the type of index 0; this entry of 5 is dated today.
            Field<Picker>(form, "pickerType").SelectedIndex = 1;
            Field<Picker>(form, "pickerUnit").SelectedIndex = 0;
            Type(form, "entryValue", "5");
            Click(form, "buttonSave");
            WaitFor<PrecipitationIndex>();
            // Worked: the 12 of rain from 20 days back counts only in the 30-day label, so the
            // 15-day label reads 0; the other type's 5 appears in neither label.
            Assert.Equal(("0", "12"), (Field<Label>(index, "labelLast15Value").Text, Field<Label>(index, "labelLast30Value").Text));

            Click(index, "buttonList");
            var list = Field<ListView>(WaitFor<PrecipitationList>(), "ListPrecipitations");
            Assert.Equal(2, list.RealizedCells.Count);
            var rain = list.RealizedCells.Select(c => (Precipitation)c.BindingContext).Single(p => p.precipitations_type == "rain");
            list.SendItemTapped(rain);
            var show = WaitFor<PrecipitationShow>();
            Click(show, "buttonEdit");
            Type(show, "entryValue", "15");
            Click(show, "buttonSave");
            // The value label updates in place after the save.
            Until(() => Field<Label>(show, "labelValueValue").Text == "15", "the saved value");
            using (var data = new DataAccess())
            {
                var saved = data.GetPrecipitationApp(rain.idApp);
                // The edit keeps the date set on creation.
                Assert.Equal((15.0, DateTime.Today.AddDays(-20)), (saved.value, saved.dated_at));
            }
            Nav.PushAsync(new ContentPage()); // another page over it, then back
            Nav.PopAsync();
            // After another page is pushed and popped, the unit picker still holds two items, not
            // more.
            Assert.Equal(2, Field<Picker>(show, "pickerUnit").Items.Count);
            Click(show, "buttonEdit");
            Type(show, "entryValue", "fifteen");
            Click(show, "buttonSave");
            WaitForAlert("Value is not a number");
            // The alert is raised once, not once per appearance of the page.
            Assert.Single(Alerts, a => a.Message == "Value is not a number");
        }

        [Fact]
        public void RainfallOfAFarmSharedReadOnlyCannotBeEdited()
        {
            string owner = NewAccount(paid: true), reader = NewAccount(paid: true);
            var web = LoginAs(owner);
            using (var data = new DataAccess())
                data.InsertPrecipitation(new Precipitation { value = 7, precipitations_type = "rain", measurement_unit = "mm", dated_at = DateTime.Today, owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, User = CurrentUser, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
            // The owner syncs from the online toolbar, and the waits end when the sync flag
            // clears, the background service completes and the label has changed.
            Field<MyToolBarOnline>(web, "myToolBar").itemSync.Activate();
            Until(() => !App.runSynchronization && SyreLin.Host.Services.Running.IsCompleted, "the owner's sync", 60000);
            Until(() => Field<MyToolBarOnline>(web, "myToolBar").itemSyncLabel.Text.Contains("minutes"), "the owner's sync label", 60000);
            // A nonzero id shows the rainfall reached the server before it is shared.
            using (var data = new DataAccess()) Assert.NotEqual(0, data.GetPrecipitationsApp(CurrentUser.idApp).Single().id);
            // The reader gets read only, without write or delete.
            Server.Store.Share(owner, reader, "Precipitation", read: true, write: false, delete: false);

            // A second registration with its own data folder, so the reader's app does not reuse
            // the owner's stored data.
            SyreLin.Host.Program.Register(Server.Url, Data + "-reader");
            Tap(OpenMenuOffline(LoginAs(reader)), "my permissions");
            var grants = Field<ListView>(WaitFor<UserGrantIndex>(), "ListUserGrant");
            // The reader's single grant opens the owner's farm menu.
            grants.SendItemTapped(grants.RealizedCells.Single().BindingContext);
            var farm = WaitFor<MenuUserGrant>();
            Click(farm, "buttonSync");
            // The sync button is enabled again once the farm's sync ends.
            Until(() => Field<Button>(farm, "buttonSync").IsEnabled, "the farm's sync", 60000);
            Tap(farm, "precipitations");
            Click(WaitFor<PrecipitationIndex>(), "buttonList");
            var list = Field<ListView>(WaitFor<PrecipitationList>(), "ListPrecipitations");
            list.SendItemTapped(list.RealizedCells.Single().BindingContext);
            // The shared rainfall is listed and opens, but its edit button stays hidden.
            Assert.False(Field<Button>(WaitFor<PrecipitationShow>(), "buttonEdit").IsVisible);
        }
    }
}
