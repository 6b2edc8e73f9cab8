/*
 * Drives the paid-tier event pages through the Driver helpers, as a user would. Each test taps a
 * tile on the page returned by Farm(), waits for the expected page, fills its named fields and
 * presses its buttons. It then checks alerts, list rows and the stored row read back through
 * DataAccess. Each new-record form is first saved with bad input, and the test checks that an
 * alert appears and the form stays on top before the corrected values are saved. The farm is
 * expected to hold herds South and North, with animals N1 and N2 in North.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace SyreLin.Tests
{
    // Health events, heats and weighings of the paid tier, from the MenuOffline tiles and the animal card.
    public class EventTests : Driver
    {
        /// <summary>
        /// Row predicate for ClickInRow: casts the row's bound item to Herd and compares its name
        /// exactly.
        /// </summary>
        static bool Named(object herd, string name) => ((Herd)herd).name == name;

        [Fact]
        public void HealthEventForAWholeHerdIsListedByHerdAndEditable()
        {
            Tap(Farm(), "health events");
            var index = WaitFor<AnimalEventIndex>();
            var herds = Field<ListView>(index, "ListHerds");
            // The rows come in South, North order, so the list does not sort herds by name
            // ascending.
            Assert.Equal(new[] { "South", "North" }, herds.RealizedCells.Select(c => ((Herd)c.BindingContext).name));

            // Presses the row's New button to create one event for the whole North herd rather
            // than for a single animal.
            ClickInRow(herds, h => Named(h, "North"), "New");
            var form = WaitFor<AnimalEventNewForm>();
            // Index 1 is the type later shown as "Vaccination" in the herd's event list.
            Field<Picker>(form, "pickerEventType").SelectedIndex = 1;
            Type(form, "entryName", "Aftosa");
            // A non-numeric day count must be refused with an alert quoting the typed text, and
            // the form stays on top (checked next).
            Type(form, "entryDays", "two");
            Click(form, "buttonSave");
            WaitForAlert("'two'");
            Assert.Same(form, Top);
            Type(form, "entryDays", "2");
            Click(form, "buttonSave");
            // A successful save pops back to the same AnimalEventIndex, so the herds list fetched
            // above is still usable.
            WaitFor<AnimalEventIndex>();

            // South got no event, so Show raises an alert instead of opening a page, and the index
            // stays on top.
            ClickInRow(herds, h => Named(h, "South"), "Show");
            WaitForAlert("No records to display");
            Assert.Same(index, Top);
            ClickInRow(herds, h => Named(h, "North"), "Show");
            var events = Field<ListView>(WaitFor<AnimalEventHerdShow>(), "listAnimalEvents");
            // One event per animal of North: the whole-herd event appears once for N1 and once for
            // N2. They are sorted here because the list order is not checked.
            Assert.Equal(new[] { "N1", "N2" }, events.RealizedCells.Select(c => ((AnimalEvent)c.BindingContext).rp_number).OrderBy(rp => rp));
            Assert.Contains("Vaccination", Descendants(events).OfType<Label>().Select(l => l.Text));

            // Either row will do, since both copies carry the name Aftosa checked below.
            var chosen = (AnimalEvent)events.RealizedCells.First().BindingContext;
            events.SendItemTapped(chosen);
            var show = WaitFor<AnimalEventShow>();
            Assert.Equal("Aftosa", Field<Label>(show, "labelName").Text);
            Click(show, "buttonEdit");
            // The edit happens in place on AnimalEventShow, whose buttonEdit switches it to
            // entries and whose buttonSave validates the day count like the new form.
            Type(show, "entryTreatment", "2 ml");
            Type(show, "entryDays", "three");
            Click(show, "buttonSave");
            WaitForAlert("'three'");
            Type(show, "entryDays", "3");
            Click(show, "buttonSave");
            // Until polls the label because the save completes asynchronously. The stored row is
            // then reread by its local id to prove the edit reached the database and not just the
            // label.
            Until(() => Field<Label>(show, "labelTreatmentValue").Text == "2 ml", "the saved treatment");
            using (var data = new DataAccess())
                Assert.Equal("2 ml", data.GetAnimalEvent(chosen.idApp).treatment);
        }

        [Fact]
        public void HealthEventFromTheAnimalCardRefusesAnEndBeforeTheStart()
        {
            // The tile text carries the animal count, so the farm is expected to hold three
            // animals.
            Tap(Farm(), "3 animals");
            var animals = WaitFor<AnimalIndex>();
            // An exact RP search opens the animal's card directly instead of a list.
            Type(animals, "entrySearch", "N1");
            Click(animals, "buttonSearch");
            var card = WaitFor<AnimalShow>();
            Tap(card, "Add Health");
            var form = WaitFor<AnimalEventNew>();
            // The end date is set to yesterday; left at its default, the start is expected to be
            // later, so the save is refused with the date alert.
            Field<DatePicker>(form, "pickerEndDate").Date = DateTime.Today.AddDays(-1);
            Field<Picker>(form, "pickerEventType").SelectedIndex = 0;
            Type(form, "entryName", "Mastitis");
            Click(form, "buttonSave");
            WaitForAlert("Fecha inicio es menor que Fecha fin");
            Assert.Same(form, Top);

            Field<DatePicker>(form, "pickerEndDate").Date = DateTime.Today.AddDays(2);
            Type(form, "entryDays", "two");
            Click(form, "buttonSave");
            WaitForAlert("'two'");
            Assert.Same(form, Top);
            Type(form, "entryDays", "2");
            Click(form, "buttonSave");
            // After the save the same AnimalShow instance comes back, and its stackAnimalEvents
            // has been refreshed to show "type - name", with type index 0 shown as Medication.
            Assert.Same(card, WaitFor<AnimalShow>());
            Assert.Contains("Medication - Mastitis", Descendants(Field<StackLayout>(card, "stackAnimalEvents")).OfType<Label>().Select(l => l.Text));
        }

        [Fact]
        public void HeatIsRecordedByRpListedAndEdited()
        {
            // Heats are entered by RP number typed into a free entry, not picked from a list, so
            // an unknown RP must be refused.
            Tap(Farm(), "heats");
            var index = WaitFor<HeatIndex>();
            Click(index, "buttonNewHeat");
            var form = WaitFor<HeatNew>();
            Type(form, "entryAnimal", "X9");
            Click(form, "buttonSave");
            WaitForAlert("No existe en animal con rp X9");
            Type(form, "entryAnimal", "N2");
            Type(form, "entryComments", "restless");
            Click(form, "buttonSave");
            WaitFor<HeatIndex>();

            var heats = Field<ListView>(index, "ListHeats");
            // Row joins the cell's texts. The single row starts with the RP and ends with the
            // comment.
            Assert.Matches("^N2 .* restless$", Row(heats.RealizedCells.Single()));
            // The row's bound Heat supplies the local id used to reread the stored heat after the
            // edit.
            var heat = (Heat)heats.RealizedCells.Single().BindingContext;
            heats.SendItemTapped(heat);
            var show = WaitFor<HeatShow>();
            Click(show, "buttonEdit");
            Type(show, "entryComments", "mounting");
            Click(show, "buttonSave");
            Until(() => Field<Label>(show, "labelCommentsValue").Text == "mounting", "the saved comment");
            using (var data = new DataAccess())
                Assert.Equal("mounting", data.GetHeatApp(heat.idApp).comments);
            // The last heat of each animal, not an older one of it nor one of another unsynced animal.
            using (var data = new DataAccess())
            {
                // Three more heats are inserted straight into the database. For N2 the -3 day heat
                // is older than the edited one; for N1 the -1 day heat is newer than its -3 day
                // one.
                foreach (var (rp, days, note) in new[] { ("N2", -3, "older"), ("N1", -3, "older"), ("N1", -1, "latest") })
                    data.InsertHeat(new Heat { rp_number = rp, comments = note, detected_at = DateTime.Today.AddDays(days), owner_id = CurrentUser.id, owner_idApp = CurrentUser.idApp, createdAtApp = DateTime.UtcNow, updatedAtApp = DateTime.UtcNow });
                // GetHeatsLastApp returns one heat per RP, the latest by detection date: N1 gives
                // "latest" (-1 beats -3) and N2 gives "mounting". Rows are sorted because the
                // result order is not checked.
                Assert.Equal(new[] { "N1 latest", "N2 mounting" }, data.GetHeatsLastApp(CurrentUser.idApp).Select(h => h.rp_number + " " + h.comments).OrderBy(r => r));
            }
        }

        [Fact]
        public void WeighingsListTheLastPerAnimalAndAnEditKeepsTheDate()
        {
            Tap(Farm(), "weighings");
            var index = WaitFor<WeightIndex>();
            Click(index, "buttonWeightNew");
            var wrong = WaitFor<WeightNew>();
            Type(wrong, "entryAnimal", "N2");
            // A non-numeric weight is refused with an alert quoting it, and the form stays on top.
            Type(wrong, "entryWeight", "heavy");
            Click(wrong, "buttonSave");
            WaitForAlert("'heavy'");
            Assert.Same(wrong, Top);
            // Nav.PopAsync is not awaited. WaitFor then blocks until WeightIndex is back on top.
            Nav.PopAsync();
            WaitFor<WeightIndex>();
            // Three weighings are entered with their own dates: two for N1, 30 and 2 days back,
            // and one for N2 five days back.
            foreach (var (rp, days, kg) in new[] { ("N1", -30, "300"), ("N1", -2, "320"), ("N2", -5, "250") })
            {
                Click(index, "buttonWeightNew");
                var form = WaitFor<WeightNew>();
                Type(form, "entryAnimal", rp);
                Field<DatePicker>(form, "pickerDate").Date = DateTime.Today.AddDays(days);
                Type(form, "entryWeight", kg);
                Click(form, "buttonSave");
                WaitFor<WeightIndex>();
            }

            var list = Field<ListView>(index, "ListWeighings");
            // The list keeps one row per animal, the latest by date: N1's 320 (day -2) hides its
            // 300 (day -30). Rows are sorted by text so the order of the list does not matter.
            var rows = list.RealizedCells.Select(Row).OrderBy(r => r).ToList();
            Assert.Equal(2, rows.Count);
            Assert.Matches("^N1 .* weight 320$", rows[0]);
            Assert.Matches("^N2 .* weight 250$", rows[1]);
            // The row bound to N1 is the -2 day, 320 kg weighing, which is the one edited below.
            var last = list.RealizedCells.Select(c => (Weighing)c.BindingContext).Single(w => w.rp_number == "N1");
            list.SendItemTapped(last);
            var show = WaitFor<WeightShow>();
            Click(show, "buttonEdit");
            Type(show, "entryWeight", "325");
            Click(show, "buttonSave");
            Until(() => Field<Label>(show, "labelWeightValue").Text == "325", "the saved weight");
            using (var data = new DataAccess())
            {
                var saved = data.GetWeightApp(last.idApp);
                // The stored weighing holds the new weight and still carries the date two days
                // back, so editing the weight does not reset the date to today.
                Assert.Equal((325.0, DateTime.Today.AddDays(-2)), (saved.weight, saved.dated_at));
            }
        }
    }
}
