/*
 * Drives the app's breeding and genetic-resource pages end to end, as a user would. Each test logs
 * in a new paid account and seeds records straight through DataAccess. It then taps tiles, clicks
 * buttons and types into fields found by reflection on the pages. Finally it checks both the rows
 * on screen and what DataAccess reads back. Farm seeds the farm, Serve writes a service without
 * any page, and Open and Mark move one cow through BreedingIndex's four list pages, each waiting
 * with Until or WaitFor because pages and lists change asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace SyreLin.Tests
{
    /// <summary>
    /// Each test gets a fresh instance, so the Driver constructor gives it its own data folder and
    /// app registration, and Dispose waits for background services to finish.
    /// </summary>
    public class BreedingTests : Driver
    {
        // A paid user's farm: a breeding herd with these cows and the bull "Bravo", made as HerdNew,
        // AnimalNew and GeneticResourceNew make them; ends on MenuOffline.
        MenuOffline Farm(params string[] cows)
        {
            // Start clears the global user, so CurrentUser is read only after LoginAs has reached
            // MenuWeb.
            var web = LoginAs(NewAccount(paid: true));
            var me = CurrentUser;
            using (var data = new DataAccess())
            {
                // Unlike Driver's herds, this one has exist_breeding set. herd.idApp is read after
                // InsertHerd, so the herd is inserted before the cows that link to it.
                var herd = new Herd { name = "Dairy", owner_id = me.id, owner_idApp = me.idApp, User = me, exist_breeding = true, active_animals = true, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow };
                data.InsertHerd(herd);
                // With no arguments the farm has the herd and Bravo but no cows.
                foreach (string rp in cows)
                    data.InsertAnimal(new Animal { rp_number = rp, species_type = "cow", male = false, owner_id = me.id, owner_idApp = me.idApp, herd_idApp = herd.idApp, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
                // Serve selects the resource with Single, so it works only while Bravo is the
                // owner's one genetic resource.
                data.InsertGenetic(new GeneticResource { name = "Bravo", breed = "Holstein", status = "active", birth = new DateTime(2015, 3, 4), owner_id = me.id, owner_idApp = me.idApp, User = me, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
            }
            return OpenMenuOffline(web);
        }

        /// <summary>
        /// Insemination rows bind Animal and the other breeding lists bind Breeding; both yield
        /// rp_number, any other binding fails the cast, and only realized cells are read.
        /// </summary>
        static IEnumerable<string> Rows(ListView list) => list.RealizedCells.Select(c => c.BindingContext is Animal a ? a.rp_number : ((Breeding)c.BindingContext).rp_number);

        [Fact]
        public void ServesADueCowFromTheBreedingMenu()
        {
            // A second resource, Zeus, is added after Bravo; pickerGenetic index 1 must select it,
            // as the check on the stored breeding's resource name confirms.
            var menu = Farm("C1");
            using (var data = new DataAccess())
                data.InsertGenetic(new GeneticResource { name = "Zeus", owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, User = CurrentUser, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
            Tap(menu, "breedings");
            var index = WaitFor<BreedingIndex>();
            Assert.Equal("breedings", Field<Label>(index, "labelTitle").Text);

            Click(index, "buttonInseminations");
            var page = WaitFor<BreedingInsemination>();
            var list = Field<ListView>(page, "listViewBreedings");
            Assert.Equal(new[] { "C1" }, Rows(list));
            Field<Picker>(page, "pickerGenetic").SelectedIndex = 1;
            // Index 1 must give the method "artificial", as asserted below.
            Field<Picker>(page, "pickerMethod").SelectedIndex = 1;
            Field<DatePicker>(page, "pickerDate").Date = DateTime.Today.AddDays(-3);
            // The predicate accepts any item, so Add is clicked in the first realized row, here
            // the only cow.
            ClickInRow(list, a => true, "Add");
            // A served cow is no longer due, so an empty list marks the save as done.
            Until(() => !list.RealizedCells.Any(), "the served cow to leave the list");

            using (var data = new DataAccess())
            {
                // Single requires exactly one breeding for the owner and, below, exactly one log.
                var breeding = data.getBreedingsApp(CurrentUser.idApp).Single();
                Assert.Equal(("service", "artificial", DateTime.Today.AddDays(-3)), (breeding.status, breeding.breeding_method, breeding.service_at));
                Assert.Equal("Zeus", data.GetGeneticApp(breeding.genetic_resource_idApp).name);
                Assert.Equal("service", data.getBreedingLogsOfBreeding(breeding.idApp).Single().current_state);
            }
        }

        [Fact]
        public void PagesThroughDueCowsAHundredAtATime()
        {
            // 150 cows named C001 to C150, zero-padded to three digits so that C100 also follows
            // C099 in text order.
            var menu = Farm(Enumerable.Range(1, 150).Select(n => "C" + n.ToString("000")).ToArray());
            Tap(menu, "breedings");
            Click(WaitFor<BreedingIndex>(), "buttonInseminations");
            // Loading 150 due cows can be slow, hence the 60 s wait.
            var page = WaitFor<BreedingInsemination>(60000);
            var list = Field<ListView>(page, "listViewBreedings");
            // The first page holds 100 rows, C001 through C100.
            Assert.Equal(("C001", "C100"), (Rows(list).First(), Rows(list).Last()));

            Click(page, "buttonNext");
            // FirstOrDefault keeps the check from throwing while the list is empty between pages;
            // the second page holds the remaining 50, C101 to C150.
            Until(() => Rows(list).FirstOrDefault() == "C101", "the second page", 60000);
            Assert.Equal("C150", Rows(list).Last());
            Click(page, "buttonBack");
            Until(() => Rows(list).FirstOrDefault() == "C001", "the first page again", 60000);
            // On the first page again the back button is hidden.
            Assert.False(Field<Button>(page, "buttonBack").IsVisible);
        }

        // Records a service as the breeding pages record one (through BreedingValidates).
        void Serve(string rp, DateTime at)
        {
            // The new Breeding is handed to BreedingValidates with an empty one beside it, so no
            // page is involved.
            using (var data = new DataAccess())
            {
                var cow = data.GetAnimalByRpNumber(rp, CurrentUser.idApp);
                // Throws if a test has added a second genetic resource.
                var bull = data.GetGeneticsApp(CurrentUser.idApp).Single();
                new BreedingValidates(new Breeding(), new Breeding { status = "service", breeding_method = "natural", service_at = at, end_of_lactancy = false, owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, animal_id = cow.id, animal_idApp = cow.idApp, genetic_resource_id = bull.id, genetic_resource_idApp = bull.idApp, updatedAtApp = DateTime.UtcNow });
            }
        }

        // Back on BreedingIndex, clicks one of its four buttons; returns the list of the page it opens.
        ListView Open<T>(string button) where T : Page
        {
            while (!(Top is BreedingIndex)) Nav.PopAsync();
            // The pop loop above polls Top after each unawaited PopAsync until BreedingIndex is
            // uppermost, so Open can be called from any page pushed over it.
            Click(Top, button);
            // WaitFor returns the opened page, so the caller gets that page's list and not the
            // index's.
            return Field<ListView>(WaitFor<T>(), "listViewBreedings");
        }

        // Clicks the button in the cow's row and waits for the row to leave the list.
        static void Mark(ListView list, string rp, string button)
        {
            // The cast to Breeding limits Mark to the service, pregnant and lactation lists, not
            // the insemination list of Animal rows.
            ClickInRow(list, b => ((Breeding)b).rp_number == rp, button);
            Until(() => !Rows(list).Contains(rp), rp + " to leave the list after " + button);
        }

        [Fact]
        public void ConfirmsAServiceRecordsTheCalvingAndEndsTheLactation()
        {
            // The cow is served 290 days back, then synced twice. Sync waits for a running sync to
            // end and then 2 s, so the second run starts after the first's log stamps.
            var menu = Farm("C1");
            Serve("C1", DateTime.Today.AddDays(-290));
            Sync(menu);
            Sync(menu);
            Tap(menu, "breedings");
            WaitFor<BreedingIndex>();

            // Each Open pops back to BreedingIndex first, so the cow moves from service to
            // pregnant to calving on three list pages.
            Mark(Open<BreedingService>("buttonServices"), "C1", "Pregnant");
            var pregnants = Open<BreedingPregnant>("buttonPregnants");
            // Top is BreedingPregnant here; its date is set before Calving so the calving is
            // recorded as five days ago.
            Field<DatePicker>(Top, "pickerDate").Date = DateTime.Today.AddDays(-5);
            Mark(pregnants, "C1", "Calving");
            var lactations = Open<BreedingLactation>("buttonLactations");
            // The lactation row of a cow that calved five days ago must show a label reading 6.
            Assert.Contains(Descendants(lactations.RealizedCells.Single()).OfType<Label>(), l => l.Text == "6");
            Mark(lactations, "C1", "End of lactation");

            using (var data = new DataAccess())
            {
                var breeding = data.getBreedingsApp(CurrentUser.idApp).Single();
                // end_of_lactancy is nullable; .Value throws if the last step left it null.
                Assert.Equal(("calving", true, DateTime.Today.AddDays(-5)), (breeding.status, breeding.end_of_lactancy.Value, breeding.calving_at));
                // This passes only if the syncs gave the breeding a server-side
                // genetic_resource_id.
                Assert.NotEqual(0, breeding.genetic_resource_id); // synced, linked by the server's ids
                var logs = data.getBreedingLogsOfBreeding(breeding.idApp);
                // One log per step, in the order the buttons were clicked.
                Assert.Equal(new[] { "service", "pregnant", "calving", "end_of_lactancy" }, logs.Select(l => l.current_state));
                Assert.Equal(breeding.id, logs[0].breeding_id);
                // A window of today alone must find no breeding for the cow once its lactation has
                // ended.
                Assert.Null(data.existBreedingForAnimal(breeding.animal_id, DateTime.Today, DateTime.Today));
                // Once the lactation has ended, the cow is listed again as pending insemination,
                // looked up by the user's server id.
                Assert.Equal(new[] { "C1" }, data.BreedingsPendingInseminationsValbetra(CurrentUser.id).Select(a => a.rp_number));
            }
        }

        [Fact]
        public void AnInfertileServiceOrAnAbortionMakesTheCowDueAgain()
        {
            var menu = Farm("C1");
            // The first service is 60 days back and is marked infertile, after which the cow must
            // be the single due row again.
            Serve("C1", DateTime.Today.AddDays(-60));
            Tap(menu, "breedings");
            WaitFor<BreedingIndex>();
            Mark(Open<BreedingService>("buttonServices"), "C1", "Infertile service");
            Assert.Equal("C1", Rows(Open<BreedingInsemination>("buttonInseminations")).Single());

            // The second service, 40 days back, goes through pregnant to abortion and must make
            // the cow due once more.
            Serve("C1", DateTime.Today.AddDays(-40));
            Mark(Open<BreedingService>("buttonServices"), "C1", "Pregnant");
            Mark(Open<BreedingPregnant>("buttonPregnants"), "C1", "Abortion");
            Assert.Equal("C1", Rows(Open<BreedingInsemination>("buttonInseminations")).Single());
        }

        [Fact]
        public void RecordsAServiceFromTheAnimalsCard()
        {
            var menu = Farm("C1");
            // The herd's tile shows its count of animals, one here.
            Tap(menu, "1 animals");
            var animals = Field<ListView>(WaitFor<AnimalIndex>(), "listViewAnimals");
            // Setting SelectedItem opens the cow's card, as tapping the row would.
            animals.SelectedItem = animals.RealizedCells.Single().BindingContext;
            Tap(WaitFor<AnimalShow>(), "Add Breeding");
            var page = WaitFor<BreedingNew>();
            // Index 0 is Bravo, the farm's only resource, and method index 1 must give
            // "artificial", as asserted at the end.
            Field<Picker>(page, "pickerGenetic").SelectedIndex = 0;
            Field<Picker>(page, "pickerMethod").SelectedIndex = 1;
            Field<DatePicker>(page, "pickerServiceDate").Date = DateTime.Today.AddDays(-2);
            Click(page, "buttonSave");
            WaitFor<AnimalShow>();
            // A second open service for the cow is refused: one breeding below.
            Tap(Top, "Add Breeding");
            page = WaitFor<BreedingNew>();
            Field<Picker>(page, "pickerGenetic").SelectedIndex = 0;
            Field<Picker>(page, "pickerMethod").SelectedIndex = 0;
            // The second save is refused and returns to the card; the lists and the single stored
            // breeding below prove that no second breeding was stored.
            Click(page, "buttonSave");
            WaitFor<AnimalShow>();

            while (Top != menu) Nav.PopAsync();
            Tap(menu, "breedings");
            WaitFor<BreedingIndex>();
            // The served cow has left the insemination list and appears once among services.
            Assert.Empty(Open<BreedingInsemination>("buttonInseminations").RealizedCells);
            Assert.Equal("C1", Rows(Open<BreedingService>("buttonServices")).Single());
            using (var data = new DataAccess())
            {
                // The owner's breedings, as the sync selects them to upload.
                var breeding = data.GetBreedingsUpdated(CurrentUser.idApp, DateTime.MinValue).Single();
                Assert.Equal(("artificial", DateTime.Today.AddDays(-2)), (breeding.breeding_method, breeding.service_at));
                // The null-conditional makes a missing resource fail the equality instead of
                // throwing.
                Assert.Equal("Bravo", data.GetGeneticApp(breeding.genetic_resource_idApp)?.name);
            }
        }

        [Fact]
        public void AddsViewsAndEditsAGeneticResource()
        {
            // This resolves to this class's params Farm with no cows, because C# drops base-class
            // candidates when a derived overload applies. Bravo is still present, so the list is
            // filtered by name below.
            var menu = Farm();
            Tap(menu, "genetics");
            var index = WaitFor<GeneticResourceIndex>();
            Click(index, "buttonGeneticResourceNew");
            var form = WaitFor<GeneticResourceNew>();
            Type(form, "entryName", "Zeus");
            Type(form, "entryBreed", "Jersey");
            // Index 0 in every picker, just so none is left empty.
            foreach (string picker in new[] { "pickerResourceType", "pickerSpeciesType", "pickerSexedStraws", "pickerTestType", "pickerStatus" })
                Field<Picker>(form, picker).SelectedIndex = 0;
            Field<DatePicker>(form, "pickerBirthDate").Date = new DateTime(2012, 6, 1);
            Type(form, "entryStraws", "ten");
            Click(form, "buttonSave");
            // The alert message contains the rejected text, and the form stays on top.
            WaitForAlert("ten"); // a straw count that is no number is shown, and the form stays
            Assert.Same(form, Top);
            Type(form, "entryStraws", "10");
            Click(form, "buttonSave");
            WaitFor<GeneticResourceIndex>();
            // The index page instance is reused after the form closes, so its list is read again.
            var list = Field<ListView>(index, "listGeneticResources");
            list.SelectedItem = list.RealizedCells.Select(c => (GeneticResource)c.BindingContext).Single(g => g.name == "Zeus");

            var show = WaitFor<GeneticResourceShow>();
            Assert.Equal("Jersey", Field<Label>(show, "labelBreedValue").Text);
            Click(show, "buttonEdit");
            Type(show, "entryBreed", "Jersey cross");
            Type(show, "entryStraws", "many");
            Click(show, "buttonSave");
            WaitForAlert("many"); // shown, and the edit stays open
            Assert.Same(show, Top);
            Type(show, "entryStraws", "4");
            Click(show, "buttonSave");
            // The breed label updates in place once the edit is saved, and the edit button becomes
            // visible again.
            Until(() => Field<Label>(show, "labelBreedValue").Text == "Jersey cross", "the saved breed");
            Assert.True(Field<Button>(show, "buttonEdit").IsVisible);
            // A lost connection opens CheckConnection on top; back on the card, each choice is listed once.
            Plugin.Connectivity.CrossConnectivity.Current.Report(false);
            var check = WaitFor<CheckConnection>();
            Plugin.Connectivity.CrossConnectivity.Current.Report(true);
            Click(check, "buttonCheck");
            Assert.Same(show, WaitFor<GeneticResourceShow>());
            // After returning, each picker must still hold one item per enum name, with none
            // repeated.
            Assert.Equal(Enum.GetNames(typeof(GeneticResource.Status)), Field<Picker>(show, "pickerStatus").Items);
            Assert.Equal(Enum.GetNames(typeof(GeneticResource.Sexed_straws)).Length, Field<Picker>(show, "pickerSexedStraws").Items.Count);
            using (var data = new DataAccess())
            {
                var saved = data.GetGeneticsApp(CurrentUser.idApp).Single(g => g.name == "Zeus");
                // The birth date set on creation survives the edit, and the straw count is the
                // numeric retry.
                Assert.Equal(("Jersey cross", new DateTime(2012, 6, 1), 4), (saved.breed, saved.birth, saved.straws));
            }
        }

        [Fact]
        public void AReadOnlyGrantShowsGeneticResourcesWithoutNewOrEdit()
        {
            string email = NewAccount(paid: true);
            // The account names itself on both sides of the share, with read but neither write nor
            // delete on GeneticResource.
            Server.Store.Share(email, email, "GeneticResource", true, false, false);
            var web = LoginAs(email);
            using (var data = new DataAccess())
            {
                data.InsertGenetic(new GeneticResource { name = "Bravo", owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, User = CurrentUser, updatedAtApp = DateTime.UtcNow, createdAtApp = DateTime.UtcNow });
            }
            Tap(OpenMenuOffline(web), "genetics");
            var index = WaitFor<GeneticResourceIndex>();
            // With read-only rights the index hides New, and the card hides Edit.
            Assert.False(Field<Button>(index, "buttonGeneticResourceNew").IsVisible);
            var list = Field<ListView>(index, "listGeneticResources");
            list.SelectedItem = list.RealizedCells.Single().BindingContext;
            Assert.False(Field<Button>(WaitFor<GeneticResourceShow>(), "buttonEdit").IsVisible);
        }
    }
}
