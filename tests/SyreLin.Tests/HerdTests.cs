// Herds and animals (issue 8): HerdIndex, HerdDetailShow, HerdShow, HerdsAnimals, HerdNew, HerdEdit,
// AnimalIndex, AnimalShow, AnimalNew, AnimalEdit, AnimalMoveHerd, from MenuOffline as a paid user.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace SyreLin.Tests
{
    /// <summary>
    /// Each test builds its own paid account through Web() or NewAccount and inserts herds and
    /// animals straight through DataAccess with AddHerd and AddAnimal. It then drives the pages
    /// with the Driver helpers and reads the database back to check what was saved.
    /// </summary>
    public class HerdTests : Driver
    {
        [Fact]
        public void HerdIndexListsHerdsWithTheirAnimalsAndOpensHerdShowHerdNewAndTheAlerts()
        {
            var menu = OpenMenuOffline(Web());
            // The weaning alert of 180 is checked after the first Sync, to show that a sync keeps
            // a value set on the phone.
            var milkers = AddHerd("Milkers", weaning: 180);
            AddHerd("Heifers");
            // A3 is the herd's only discard, which gives the single to_discard alert counted
            // below.
            AddAnimal(milkers, "A3", discard: true); // registered before its herd's first sync
            Sync(menu);
            using (var data = new DataAccess()) Assert.Equal(180, data.getHerdApp(milkers.idApp).weaning_alert);
            AddAnimal(milkers, "A1");
            AddAnimal(milkers, "A2");
            // A1's medication ends today, so it still counts as a current event and gives the
            // herd's single medicine alert.
            using (var data = new DataAccess())
                data.InsertAnimalEvent(new AnimalEvent { rp_number = "A1", event_type = "medication", event_name = "Mastitis", date = DateTime.Today, end_date = DateTime.Today, owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, createdAtApp = DateTime.UtcNow, updatedAtApp = DateTime.UtcNow });
            Sync(menu);

            Tap(menu, "herds");
            var index = WaitFor<HerdIndex>();
            var list = Field<ListView>(index, "listViewHerds");
            // Each row joins its label texts; the count covers all three animals, A3 included.
            Assert.Equal(new[] { "Milkers 3 animals", "Heifers 0 animals" },
                list.RealizedCells.Select(c => string.Join(" ", Descendants(c).OfType<Label>().Select(l => l.Text))));
            // A new ListView with the HerdCell template over the same items yields a cell of its
            // own, whose named children can be read without touching the page's list.
            var cell = new ListView { ItemTemplate = new DataTemplate(typeof(HerdCell)), ItemsSource = list.ItemsSource }.RealizedCells[0];
            Assert.Single(Field<StackLayout>(cell, "stackAlerts").Children);
            // Rebinding the same cell to Heifers, which has no alerts, must rebuild it: stackMain
            // is left with 2 children and gridAlerts with 4 row definitions.
            cell.BindingContext = list.RealizedCells[1].BindingContext; // the list recycles the cell
            Assert.Equal((2, 4), (Field<StackLayout>(cell, "stackMain").Children.Count, Field<Grid>(cell, "gridAlerts").RowDefinitions.Count));

            ClickInRow(list, h => ((Herd)h).name == "Milkers", "View alerts");
            var alerts = WaitFor<HerdDetailShow>();
            // Until waits for the alerts page to load its counts asynchronously: its title becomes
            // the herd's name and a count label reads 1.
            Until(() => alerts.Title == "Milkers" && Descendants(alerts).OfType<Label>().Any(l => l.Text == "1"), "the herd's alerts");
            // The alert grid holds exactly two alerts, each an image and a count: one medicine
            // alert from A1's event and one discard alert from A3.
            Assert.Equal(new[] { "medicine.png 1", "to_discard.png 1" }, Descendants(alerts).OfType<Grid>().Single().Children
                .Select(a => ((FileImageSource)Descendants(a).OfType<Image>().Single().Source).File + " " + Descendants(a).OfType<Label>().Single().Text));
            Back();

            // Setting SelectedItem stands in for a tap on the Heifers row and opens HerdShow.
            list.SelectedItem = list.RealizedCells[1].BindingContext;
            Assert.Equal("Heifers", Field<Label>(WaitFor<HerdShow>(), "labelTitle").Text);
            Back();

            Click(WaitFor<HerdIndex>(), "buttonNewHerd");
            WaitFor<HerdNew>();
            // The herd's current health events (A1's, ending today) are counted.
            using (var data = new DataAccess()) Assert.Equal(1, data.GetAnimalEventCurrentByHerdCant(data.getHerdApp(milkers.idApp).id));
        }

        [Fact]
        public void HerdShowShowsTheHerdsSettingsAndOpensHerdEditAnimalNewAndItsAnimalsFiftyAPage()
        {
            var web = Web();
            var herd = AddHerd("Fatteners", weights: true);
            // The "00" format pads to two digits, giving F01 to F51, which are 51 animals, one
            // more than a page.
            for (int i = 1; i <= 51; i++) AddAnimal(herd, "F" + i.ToString("00"));
            Tap(OpenMenuOffline(web), "herds");
            var herds = Field<ListView>(WaitFor<HerdIndex>(), "listViewHerds");
            herds.SelectedItem = herds.RealizedCells[0].BindingContext;
            var show = WaitFor<HerdShow>();
            // AddHerd sets the move-before weight to 350, and with weight management on, the
            // card's buttons show it.
            Assert.Contains("350", Descendants(Field<Grid>(show, "gridButtons")).OfType<Label>().Select(l => l.Text));

            Tap(show, "Edit");
            WaitFor<HerdEdit>();
            Back();
            // After coming back from HerdEdit, stackWeight holds exactly two children.
            Assert.Equal(2, Field<StackLayout>(show, "stackWeight").Children.Count);

            Tap(show, "Enter a new animal");
            var herdPicker = Field<Picker>(WaitFor<AnimalNew>(), "pickerHerd");
            // Opened from a herd's card, AnimalNew preselects that herd in its picker.
            Assert.Equal("Fatteners", herdPicker.Items[herdPicker.SelectedIndex]);
            Back();

            Tap(show, "Animals in herd");
            var page = WaitFor<HerdsAnimals>();
            var animals = Field<ListView>(page, "listViewAnimals");
            // The list shows at most 50 animals per page, so the 51st (F51) is alone on the second
            // page after buttonNext.
            Assert.Equal(50, animals.RealizedCells.Count);
            // Rebinding the first cell to another animal checks that a recycled cell is rebuilt
            // with 3 children in stackMain.
            animals.RealizedCells[0].BindingContext = animals.RealizedCells[1].BindingContext; // the list recycles the cell
            Assert.Equal(3, Field<StackLayout>(animals.RealizedCells[0], "stackMain").Children.Count);
            Click(page, "buttonNext");
            Assert.Equal(new[] { "F51" }, animals.RealizedCells.Select(c => ((Animal)c.BindingContext).rp_number));
            animals.SelectedItem = animals.RealizedCells[0].BindingContext;
            Assert.Equal("F51", Field<Label>(WaitFor<AnimalShow>(), "labelRpNumber").Text);
        }

        [Fact]
        public void HerdNewSavesAHerdOnceItHasNameClassAndIconAndHerdEditUpdatesOrRemovesIt()
        {
            Tap(OpenMenuOffline(Web()), "herds");
            Click(WaitFor<HerdIndex>(), "buttonNewHerd");
            var form = WaitFor<HerdNew>();
            // Validation runs in a fixed order and stops at the first failure: name, then class,
            // then icon, then the numeric entries.
            Click(form, "buttonSave");
            WaitForAlert("Name is empty");
            Type(form, "entryName", "Calves");
            Click(form, "buttonSave");
            WaitForAlert("Herd Class is empty");
            // Class index 2 and icon index 1 are stored as "buffalo" and "blue", as the assertion
            // below reads back from the saved herd.
            Field<Picker>(form, "pickerHerdClass").SelectedIndex = 2;
            Click(form, "buttonSave");
            WaitForAlert("Herd Icon is empty");
            Field<Picker>(form, "pickerHerdIcon").SelectedIndex = 1;
            Type(form, "entryMoveBefore", "ten");
            Click(form, "buttonSave");
            WaitForAlert("'ten'");
            // An empty move-before entry is accepted as no value, unlike non-numeric text.
            Type(form, "entryMoveBefore", "");
            Type(form, "entryWeightWarningRate", "0.5");
            Click(form, "buttonSave");

            var herds = Field<ListView>(WaitFor<HerdIndex>(), "listViewHerds");
            var herd = (Herd)herds.RealizedCells.Single().BindingContext;
            Assert.Equal(("Calves", "buffalo", "blue", 0.5), (herd.name, herd.herd_class, herd.herd_icon, herd.weight_warning_rate));

            herds.SelectedItem = herd;
            Tap(WaitFor<HerdShow>(), "Edit");
            var edit = WaitFor<HerdEdit>();
            // A lost connection opens CheckConnection on top; back on the form, each class is listed once.
            Plugin.Connectivity.CrossConnectivity.Current.Report(false);
            var check = WaitFor<CheckConnection>();
            Plugin.Connectivity.CrossConnectivity.Current.Report(true);
            Click(check, "buttonCheck");
            Assert.Same(edit, WaitFor<HerdEdit>());
            // The picker's item count must equal the number of Herd_class names, even after the
            // form is shown again.
            Assert.Equal(Enum.GetNames(typeof(Herd.Herd_class)).Length, Field<Picker>(edit, "pickerHerdClass").Items.Count);
            Type(edit, "entryName", "Weaned calves");
            // The weaning alert must be a whole number, so "1.5" is refused, while an empty entry
            // is accepted.
            Type(edit, "entryWeaningAlert", "1.5");
            Click(edit, "buttonUpdate");
            WaitForAlert("Weaning alert is not a number");
            Type(edit, "entryWeaningAlert", "");
            Type(edit, "entryWeightWarningRate", "0.75");
            Click(edit, "buttonUpdate");
            // Update returns to HerdShow, and the herd is reread by its local id so the check sees
            // what was stored, not the page's copy.
            WaitFor<HerdShow>();
            using (var data = new DataAccess())
            {
                herd = data.getHerdApp(herd.idApp);
            }
            Assert.Equal(("Weaned calves", 0.75), (herd.name, herd.weight_warning_rate));

            // Remove: the herd and its animals go, another unsynced herd's animals stay.
            var bulls = AddHerd("Bulls");
            // B1 sits in a second unsynced herd to show that the delete only removes animals of
            // the herd being deleted.
            AddAnimal(bulls, "B1");
            AddAnimal(herd, "W1");
            Tap(WaitFor<HerdShow>(), "Edit");
            Click(WaitFor<HerdEdit>(), "buttonDelete");
            // After the delete, the index lists only Bulls, matched by local id.
            Assert.Equal(new[] { bulls.idApp }, Field<ListView>(WaitFor<HerdIndex>(), "listViewHerds").RealizedCells.Select(c => ((Herd)c.BindingContext).idApp));
            using (var data = new DataAccess())
            {
                Assert.Empty(data.GetAnimalsByHerd(herd.idApp));
                Assert.Single(data.GetAnimalsByHerd(bulls.idApp));
            }
            // herds is still the list of the same HerdIndex, now holding only Bulls; deleting it
            // too leaves the list empty.
            herds.SelectedItem = herds.RealizedCells.Single().BindingContext;
            Tap(WaitFor<HerdShow>(), "Edit");
            Click(WaitFor<HerdEdit>(), "buttonDelete");
            Assert.Empty(Field<ListView>(WaitFor<HerdIndex>(), "listViewHerds").RealizedCells);
        }

        [Fact]
        public void HerdNewSavesTheHerdOfAUserWhoseLocalIdIsNotThatOfItsFarm()
        {
            // Two paid accounts: the owner shares its herds and animals with the other account,
            // which is the one that logs in.
            string email = NewAccount(true), owner = NewAccount(true);
            Server.Store.Share(owner, email, "Herd", true, true, false);
            Server.Store.Share(owner, email, "Animal", true, true, false);
            Start();
            // FirstTime and SignUp lead to the Login page, before which a user row is inserted so
            // that local ids no longer match.
            Click(WaitFor<FirstTime>(), "button1");
            Click(WaitFor<SignUp>(), "buttonLogin");
            // Someone used this phone before: our user gets local id 2, while our farm gets local id 1.
            using (var data = new DataAccess())
            {
                data.InsertUser(new User { id = 999999, name = "before", email_address = "before@farm.test", language = "en_US" });
            }
            var login = WaitFor<Login>();
            Type(login, "entryUserName", email);
            Type(login, "entryUserPass", Password);
            Click(login, "buttonLogin");
            // Logging in can take a while, so MenuWeb gets a longer wait.
            var menu = OpenMenuOffline(WaitFor<MenuWeb>(60000));
            Tap(menu, "herds");
            Click(WaitFor<HerdIndex>(), "buttonNewHerd");
            var form = WaitFor<HerdNew>();
            Type(form, "entryName", "Calves");
            Field<Picker>(form, "pickerHerdClass").SelectedIndex = 0;
            Field<Picker>(form, "pickerHerdIcon").SelectedIndex = 0;
            Click(form, "buttonSave");

            var herd = (Herd)Field<ListView>(WaitFor<HerdIndex>(), "listViewHerds").RealizedCells.Single().BindingContext;
            using (var data = new DataAccess())
            {
                // The herd's farm_id is the server id of the user's first local farm, looked up
                // through the user's own local id (2), not the farm's local id.
                Assert.Equal(data.GetFarmsApp(CurrentUser.idApp)[0].id, herd.farm_id);
            }

            // A farm shared with me (write): its farm row is not on this phone, so the herd takes farm id 0.
            Field<MyToolBarOffline>(menu, "myToolBar").itemMultiuser.Activate();
            var grants = Field<ListView>(WaitFor<UserGrantIndex>(), "ListUserGrant");
            grants.SelectedItem = grants.RealizedCells.Single().BindingContext;
            Tap(WaitFor<MenuUserGrant>(), "herds");
            Click(WaitFor<HerdIndex>(), "buttonNewHerd");
            form = WaitFor<HerdNew>();
            Type(form, "entryName", "Heifers");
            Field<Picker>(form, "pickerHerdClass").SelectedIndex = 0;
            Field<Picker>(form, "pickerHerdIcon").SelectedIndex = 0;
            Click(form, "buttonSave");
            var herds = Field<ListView>(WaitFor<HerdIndex>(), "listViewHerds");
            herd = (Herd)herds.RealizedCells.Single().BindingContext;
            // Only Heifers is listed here, so the user's own Calves is not shown in the shared
            // farm's herds.
            Assert.Equal(("Heifers", 0), (herd.name, herd.farm_id));

            // The farm's user is below level 500 here: an animal new from the herd's card takes the herd's server id,
            // an edited one keeps both of its herd's ids.
            var stray = new Animal { rp_number = "H2", species_type = "cow", owner_id = herd.owner_id, owner_idApp = herd.owner_idApp, herd_idApp = herd.idApp, createdAtApp = DateTime.UtcNow, updatedAtApp = DateTime.UtcNow };
            using (var data = new DataAccess())
            {
                // A Cow species owned by the herd's owner is inserted so the species picker has an
                // item at index 0.
                data.insertManySpecies(new List<Species.RootObject> { new Species.RootObject { species = new Species { name = "Cow", code = "cow", owner_id = herd.owner_id } } });
                data.InsertAnimal(stray);
            }
            herds.SelectedItem = herd;
            var card = WaitFor<HerdShow>();
            Tap(card, "Enter a new animal");
            var animalForm = WaitFor<AnimalNew>();
            Type(animalForm, "entryRpNumber", "H1");
            Field<Picker>(animalForm, "pickerSpecies").SelectedIndex = 0;
            Click(animalForm, "buttonSave");
            Tap(WaitFor<HerdShow>(), "Animals in herd");
            var animals = Field<ListView>(WaitFor<HerdsAnimals>(), "listViewAnimals");
            // The herd lists a single animal, which is opened, edited and saved unchanged; the
            // card must still name the herd.
            animals.SelectedItem = animals.RealizedCells.Single().BindingContext;
            Tap(WaitFor<AnimalShow>(), "Edit");
            Click(WaitFor<AnimalEdit>(), "buttonUpdate");
            Assert.Equal("Heifers", Field<Label>(WaitFor<AnimalShow>(), "labelHerd").Text);
            using (var data = new DataAccess())
            {
                // H1, created from the herd's card, is stored with the herd's server id. H2, after
                // the edit, carries both the server and the local herd id.
                Assert.Equal(herd.id, data.GetAnimalByRpNumber("H1", herd.owner_idApp).herd_id);
                var edited = data.GetAnimalByRpNumber("H2", herd.owner_idApp);
                Assert.Equal((herd.id, herd.idApp), (edited.herd_id, edited.herd_idApp));
            }
        }

        [Fact]
        public void AnimalIndexBrowsesFiftyAPageSearchesByRpAndOpensAnimalNew()
        {
            var web = Web();
            var herd = AddHerd("Milkers");
            for (int i = 1; i <= 51; i++) AddAnimal(herd, "M" + i.ToString("00"));
            // The menu tile carries the animal count, here all 51.
            Tap(OpenMenuOffline(web), "51 animals");
            var index = WaitFor<AnimalIndex>();
            var animals = Field<ListView>(index, "listViewAnimals");
            Assert.Equal(50, animals.RealizedCells.Count);
            // The first row's first label is the RP, and the page starts at M01.
            Assert.Equal("M01", Descendants(animals.RealizedCells[0]).OfType<Label>().First().Text);
            Click(index, "buttonNext");
            Assert.Equal(new[] { "M51" }, animals.RealizedCells.Select(c => ((Animal)c.BindingContext).rp_number));
            // buttonBack returns to the first page of 50.
            Click(index, "buttonBack");
            Assert.Equal(50, animals.RealizedCells.Count);

            animals.SelectedItem = animals.RealizedCells[1].BindingContext;
            Assert.Equal("M02", Field<Label>(WaitFor<AnimalShow>(), "labelRpNumber").Text);
            Back();
            // The search checks for an empty RP first, then for an unknown one, and an exact match
            // opens the card.
            Click(WaitFor<AnimalIndex>(), "buttonSearch");
            WaitForAlert("Rp Number is empty");
            Type(index, "entrySearch", "X9");
            Click(index, "buttonSearch");
            WaitForAlert("No records to display");
            Type(index, "entrySearch", "M51");
            Click(index, "buttonSearch");
            Assert.Equal("M51", Field<Label>(WaitFor<AnimalShow>(), "labelRpNumber").Text);
            Back();
            Click(WaitFor<AnimalIndex>(), "buttonNewAnimal");
            WaitFor<AnimalNew>();
        }

        [Fact]
        public void AnimalIndexGoesBackToTheMenuWhenThereIsNoHerdForANewAnimal()
        {
            Tap(OpenMenuOffline(Web()), "0 animals");
            // With no herd to put an animal in, AnimalNew is not kept: the app goes back to
            // MenuOffline and AnimalNew is not left on the navigation stack.
            Click(WaitFor<AnimalIndex>(), "buttonNewAnimal");
            WaitFor<MenuOffline>();
            Assert.DoesNotContain(Nav.Navigation.NavigationStack, p => p is AnimalNew);
        }

        [Fact]
        public void AnimalShowShowsTheAnimalsValuesAlertsAndHistoriesAndOpensItsTiles()
        {
            var web = Web();
            var animal = AddAnimal(AddHerd("Fatteners", weights: true), "B7");
            using (var data = new DataAccess())
            {
                // B7 gets a detail row, a 420 kg weighing two days back, a heat nine days back and
                // an event running from yesterday to three days ahead, which is current today.
                data.InsertAnimalDetail(new AnimalDetail { animalIdApp = animal.idApp, rp_number = "B7", owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp });
                data.InsertWeight(new Weighing { rp_number = "B7", weight = 420, dated_at = DateTime.Today.AddDays(-2), owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp });
                data.InsertHeat(new Heat { rp_number = "B7", detected_at = DateTime.Today.AddDays(-9), owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp });
                data.InsertAnimalEvent(new AnimalEvent { rp_number = "B7", event_name = "Mastitis", date = DateTime.Today.AddDays(-1), end_date = DateTime.Today.AddDays(3), owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp });
                // B8 points to server herd 77 with no local herd, to show that its card still
                // opens.
                var stray = new Animal { rp_number = "B8", species_type = "cow", owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, herd_id = 77, createdAtApp = DateTime.UtcNow, updatedAtApp = DateTime.UtcNow };
                data.InsertAnimal(stray); // its herd is not on this phone
                data.InsertAnimalDetail(new AnimalDetail { animalIdApp = stray.idApp, rp_number = "B8", owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp });
            }
            Tap(OpenMenuOffline(web), "1 animals");
            var index = WaitFor<AnimalIndex>();
            Type(index, "entrySearch", "B7");
            Click(index, "buttonSearch");
            var show = WaitFor<AnimalShow>();
            // The birth date comes from AddAnimal (1 March 2020) and is shown in the user's date
            // format.
            Assert.Equal(("Fatteners", "cow", new DateTime(2020, 3, 1).ToString(CurrentUser.dateFormat)),
                (Field<Label>(show, "labelHerd").Text, Field<Label>(show, "labelSpeciesTypeValue").Text, Field<Label>(show, "labelBirthDateValue").Text));
            // The last weighing of 420 and the running event both appear among the card's alerts.
            Assert.Contains("420", Texts(show, "stackAlerts"));
            Assert.Contains("With medication", Texts(show, "stackAlerts"));
            Assert.Contains(Texts(show, "stackHeats"), t => t == DateTime.Today.AddDays(-9).ToString(CurrentUser.dateFormat));
            Assert.Contains(Texts(show, "stackWeighings"), t => t.EndsWith("420"));
            Assert.Contains(Texts(show, "stackAnimalEvents"), t => t.EndsWith("Mastitis"));

            // Each tile must open its page on top within 15 seconds. The failure message names the
            // page that was on top instead.
            foreach (var (tile, page) in new[] { ("Move this animal to another herd", typeof(AnimalMoveHerd)), ("Add Milk", typeof(AnimalControlIndex)),
                ("Add Weight", typeof(WeightNew)), ("Add Health", typeof(AnimalEventNew)), ("Add Heat", typeof(HeatNew)), ("Edit", typeof(AnimalEdit)) })
            {
                Tap(show, tile);
                Until(() => page.IsInstanceOfType(Top), () => page.Name + " from " + tile + " (top is " + Top.GetType().Name + ")", 15000);
                Back();
            }
            // The first Back leaves AnimalShow for AnimalIndex, whose search is reused for B8.
            Back();
            Type(WaitFor<AnimalIndex>(), "entrySearch", "B8");
            Click(index, "buttonSearch");
            Assert.Equal("cow", Field<Label>(WaitFor<AnimalShow>(), "labelSpeciesTypeValue").Text);
            // Deleting another unsynced animal keeps B7's records; deleting B7 takes its detail.
            using (var data = new DataAccess())
            {
                // B9 is created and deleted at once to show that deleting an unsynced animal
                // leaves B7's weighing, heat and event, one each.
                data.DeleteAnimal(AddAnimal(AddHerd("Calves"), "B9"));
                Assert.Equal((1, 1, 1), (data.GetWeighingsAnimal("B7", CurrentUser.idApp).Count, data.GetHeatsAnimal("B7", CurrentUser.idApp).Count, data.GetAnimalEventsAnimal("B7", CurrentUser.idApp).Count));
                data.DeleteAnimal(animal);
                // Deleting B7 also removes its AnimalDetail row, looked up by the animal's local
                // id.
                Assert.Null(data.GetAnimalDetail(animal.idApp));
            }
        }

        [Fact]
        public void AnimalNewRegistersAnAnimalAnimalEditUpdatesItAndAnimalMoveHerdMovesIt()
        {
            var web = Web();
            var milkers = AddHerd("Milkers");
            AddHerd("Dry cows");
            AddAnimal(milkers, "C1");
            Tap(OpenMenuOffline(web), "1 animals");
            var index = WaitFor<AnimalIndex>();
            Click(index, "buttonNewAnimal");
            var form = WaitFor<AnimalNew>();
            // AnimalNew validates in order: RP empty, RP already taken (C1), species, herd, then
            // birth weight.
            Click(form, "buttonSave");
            WaitForAlert("Rp Number is empty");
            Type(form, "entryRpNumber", "C1");
            Click(form, "buttonSave");
            WaitForAlert("The animal already exists");
            Type(form, "entryRpNumber", "C2");
            Click(form, "buttonSave");
            WaitForAlert("Species is empty");
            var species = Field<Picker>(form, "pickerSpecies");
            species.SelectedIndex = species.Items.IndexOf("Cow");
            Click(form, "buttonSave");
            WaitForAlert("Herd is empty");
            var herds = Field<Picker>(form, "pickerHerd");
            herds.SelectedIndex = herds.Items.IndexOf("Milkers");
            Type(form, "entryBreed", "Jersey");
            Field<DatePicker>(form, "pickerBirthDate").Date = new DateTime(2021, 5, 4);
            // A birth weight containing a letter is refused with the number alert, while an empty
            // one is accepted.
            Type(form, "entryBirthWeight", "3O");
            Click(form, "buttonSave");
            WaitForAlert("Birth weight is not a number");
            Type(form, "entryBirthWeight", "");
            Click(form, "buttonSave");

            Type(WaitFor<AnimalIndex>(), "entrySearch", "C2");
            Click(index, "buttonSearch");
            var show = WaitFor<AnimalShow>();
            Assert.Equal(("Jersey", "Milkers"), (Field<Label>(show, "labelBreedValue").Text, Field<Label>(show, "labelHerd").Text));
            Tap(show, "Edit");
            var edit = WaitFor<AnimalEdit>();
            Type(edit, "entryBreed", "Holstein");
            // Clearing the birth weight on edit stores no value, and the label shows an empty
            // string, while the birth date set at creation stays.
            Type(edit, "entryBirthWeight", "");
            Click(edit, "buttonUpdate");
            WaitFor<AnimalShow>();
            Assert.Equal(("Holstein", new DateTime(2021, 5, 4).ToString(CurrentUser.dateFormat), ""),
                (Field<Label>(show, "labelBreedValue").Text, Field<Label>(show, "labelBirthDateValue").Text, Field<Label>(show, "labelBirthWeightValue").Text));

            // The herds are not synced yet (server id 0): the other one is still a destination.
            Tap(show, "Move this animal to another herd");
            // The move page lists herds by name; tapping one moves the animal and returns to the
            // same card, which shows the new herd.
            Tap(WaitFor<AnimalMoveHerd>(), "Dry cows");
            WaitFor<AnimalShow>();
            Assert.Equal("Dry cows", Field<Label>(show, "labelHerd").Text);
        }

        // A paid account, logged in, on MenuWeb. The account made before it keeps its server id apart from its local id (1).
        MenuWeb Web()
        {
            // A free account is made first so the paid account's ids on the server and on the
            // phone differ.
            NewAccount(false);
            return LoginAs(NewAccount(true));
        }

        /// <summary>
        /// Collects the texts of all labels under the named StackLayout of a page, nested ones
        /// included.
        /// </summary>
        static List<string> Texts(Page page, string stack) =>
            Descendants(Field<StackLayout>(page, stack)).OfType<Label>().Select(l => l.Text).ToList();

        /// <summary>
        /// Inserts a herd straight into the local database, bypassing the forms. Defaults are class
        /// cow, icon green and move-before weight 350; callers read its local id from the returned
        /// object.
        /// </summary>
        Herd AddHerd(string name, bool weights = false, int? weaning = null)
        {
            var herd = new Herd
            {
                name = name, herd_class = "cow", herd_icon = "green", active_animals = true, weight_management = weights, weight_move_before = 350, weaning_alert = weaning,
                owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, createdAtApp = DateTime.UtcNow, updatedAtApp = DateTime.UtcNow
            };
            using (var data = new DataAccess()) data.InsertHerd(herd);
            return herd;
        }

        Animal AddAnimal(Herd herd, string rp, bool discard = false)
        {
            // The herd is reread by local id, so an animal added after a Sync carries the herd's
            // server id and not the one in the caller's copy.
            using (var data = new DataAccess()) herd = data.getHerdApp(herd.idApp);
            var animal = new Animal
            {
                rp_number = rp, species_type = "cow", to_discard = discard, birth_date = new DateTime(2020, 3, 1),
                owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, herd_id = herd.id, herd_idApp = herd.idApp,
                createdAtApp = DateTime.UtcNow, updatedAtApp = DateTime.UtcNow
            };
            using (var data = new DataAccess()) data.InsertAnimal(animal);
            return animal;
        }

        /// <summary>
        /// The pop is not awaited; callers follow it with WaitFor or act on a page they already
        /// hold.
        /// </summary>
        void Back() => Nav.PopAsync();
    }
}
