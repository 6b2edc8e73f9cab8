/*
 * Displays one precipitation record of a given user. The page opens read-only and can be switched
 * to edit mode only when a Precipitation grant gives write permission. The constructor translates
 * the static labels, falling back to English, and caches that permission. OnAppearing fills the
 * type and unit pickers from the model's enums with translated text, keeping parallel lists of the
 * raw enum names. It then loads the record into inputs and labels and locks the form. Edit reveals
 * the inputs, and Save validates them, writes them into the same record object, persists it,
 * refreshes the labels and locks the form again.
 */
using System;
using System.Collections.Generic;
using Plugin.Connectivity;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using SQLite.Net;

namespace SyreLin
{
    public partial class PrecipitationShow : ContentPage
    {

        /// <summary>
        /// Record shown on the page; Save changes this same instance in place before passing it to
        /// UpdatePrecipitation.
        /// </summary>
        Precipitation currentPrecipitation;
        /// <summary>
        /// User whose record is shown; supplies the translation language, the date format for every
        /// date label and the owner link written on save.
        /// </summary>
        User currentUser;
        string language;
        int user_grant_id;

        /// <summary>
        /// Raw enum names in picker order, so position N of pickerType maps back to the stored
        /// precipitations_type code while the picker shows translated text; rebuilt in OnAppearing.
        /// </summary>
        IList<string> listType = new List<string>();
        /// <summary>
        /// Same role as listType, for measurement units and pickerUnit.
        /// </summary>
        IList<string> listUnit = new List<string>();
        /// <summary>
        /// Read once when the page object is built; compared with currentUser and passed as the
        /// second id in the grant lookup.
        /// </summary>
        User globalUser = Global.globalCurrentUser;
        string user_grant_email = string.Empty;
        /// <summary>
        /// Cached grant result; blockObjects reads it to decide whether Edit reappears after the
        /// form is locked.
        /// </summary>
        bool writePermission;

        public PrecipitationShow(Precipitation precipitation, User user)
        {
            InitializeComponent();

            currentPrecipitation = precipitation;
            currentUser = user;
            language = currentUser.language;

            // The grant email and id are filled only when the shown user differs from the global
            // user; otherwise they keep their defaults.
            if (currentUser.id != globalUser.id)
            {
                user_grant_email = currentUser.email_address;
                user_grant_id = currentUser.id;
            }

            using (var dataAccess = new DataAccess())
            {                
                labelTitle.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                // dateFormat is used as a DateTime format string; the title is redrawn with it
                // after every save.
                labelTitle.Text = currentPrecipitation.dated_at.ToString(currentUser.dateFormat);

                // Every label below follows the same pattern: look up a key in the user's language
                // and use the English default when the lookup returns string.Empty.
                string labelDate_text = dataAccess.GetTranslationText(language, "precipitations.dated_at");
                if (labelDate_text == string.Empty)
                {
                    labelDate.Text = "Date";
                }
                else
                {
                    labelDate.Text = labelDate_text;
                }

                string labelTypeText = dataAccess.GetTranslationText(language, "precipitations.precipitations_type");
                if (labelTypeText == string.Empty)
                {
                    labelType.Text = "Precipitation type";
                }
                else
                {
                    labelType.Text = labelTypeText;
                }

                string labelValue_text = dataAccess.GetTranslationText(language, "precipitations.value");
                if (labelValue_text == string.Empty)
                {
                    labelValue.Text = "Value";
                }
                else
                {
                    labelValue.Text = labelValue_text;
                }

                string labelUnit_text = dataAccess.GetTranslationText(language, "precipitations.measurement_unit");
                if (labelUnit_text == string.Empty)
                {
                    labelUnit.Text = "Measurement unit";
                }
                else
                {
                    labelUnit.Text = labelUnit_text;
                }

                string labelComments_text = dataAccess.GetTranslationText(language, "animal_controls.comments");
                if (labelComments_text == string.Empty)
                {
                    labelComments.Text = "Comments";
                }
                else
                {
                    labelComments.Text = labelComments_text;
                }

                // The text set here is overwritten by the hobo.actions.save lookup further down,
                // so the Save button ends up showing that later label.
                string buttonSave_text = dataAccess.GetTranslationText(language, "control_details.actions.create");
                if (buttonSave_text == string.Empty)
                {
                    buttonSave.Text = "Create milking detail record";
                }
                else
                {
                    buttonSave.Text = buttonSave_text;
                }

                string buttonEdit_text = dataAccess.GetTranslationText(language, "hobo.show.edit_link");
                if (buttonEdit_text == string.Empty)
                {
                    buttonEdit.Text = "Edit";
                }
                else
                {
                    buttonEdit.Text = buttonEdit_text;
                }

                string buttonSave_text2 = dataAccess.GetTranslationText(language, "hobo.actions.save");
                if (buttonSave_text2 == string.Empty)
                {
                    buttonSave.Text = "Save";
                }
                else
                {
                    buttonSave.Text = buttonSave_text2;
                }

                // Looks up the Precipitation grant between the shown user and the global user; a
                // null grant counts as no write permission.
                UserGrant userGrant = dataAccess.GetUserGrantByFeature(currentUser.id, globalUser.id, "Precipitation");
                writePermission = userGrant != null && userGrant.write_permission;

                // Visibility set here is set again by blockObjects from writePermission when the
                // page appears.
                if (userGrant != null && userGrant.write_permission)
                {
                    buttonEdit.IsVisible = true;
                }
                else
                {
                    buttonEdit.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Validates both pickers and parses the value, then writes every field into
        /// currentPrecipitation and persists it. Afterwards it refreshes the read-only labels and
        /// locks the form; any early alert leaves the record untouched.
        /// </summary>
        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // SelectedIndex -1 means no item is chosen; the alert is awaited and nothing is
            // written.
            if (pickerType.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Tipo está vacio", "Ok");
                pickerType.Focus();
            }
            else if (pickerUnit.SelectedIndex == -1)
            {
                await DisplayAlert("Error", "Unidad está vacio", "Ok");
                pickerType.Focus();
            }
            else
            {
                var date = pickerDate.Date;

                double value;

                // An empty entry is saved as 0. Text that double.TryParse rejects under the
                // current culture, such as "abc", shows an alert and returns before any field is
                // changed.
                if (string.IsNullOrEmpty(entryValue.Text))
                {
                    value = 0;
                }
                else if (!double.TryParse(entryValue.Text, out value))
                {
                    await DisplayAlert("Error", "Value is not a number", "Ok");
                    return;
                }

                // The parallel lists turn the picker position into the stored code, so "cm" is
                // saved even when the picker shows a translated word.
                string unit = listUnit[pickerUnit.SelectedIndex];
                string type = listType[pickerType.SelectedIndex];

                currentPrecipitation.dated_at = pickerDate.Date;
                currentPrecipitation.measurement_unit = unit;
                currentPrecipitation.precipitations_type = type;
                currentPrecipitation.value = value;
                currentPrecipitation.comments = entryComments.Text;
                // updatedAtApp is stamped in UTC, while dated_at comes straight from the date
                // picker.
                currentPrecipitation.updatedAtApp = DateTime.UtcNow;
                // Links the record to the shown user's local key so the ManyToOne User relation
                // resolves to that user.
                currentPrecipitation.owner_idApp = currentUser.idApp;
                currentPrecipitation.User = currentUser;

                using (var dataAccess = new DataAccess())
                {
                    dataAccess.UpdatePrecipitation(currentPrecipitation);
                }

                int i = 0;
                int selectedIndexUnit = 0;

                // Re-derives the unit index from the saved string by walking Measurement_unit in
                // declaration order: "mm" gives 0, "cm" gives 1, and a value matching no name
                // leaves 0.
                foreach (var field in Enum.GetValues(typeof(Precipitation.Measurement_unit)))
                {
                    if (currentPrecipitation.measurement_unit == field.ToString())
                    {
                        selectedIndexUnit = i;
                    }
                    i++;
                }

                pickerUnit.SelectedIndex = selectedIndexUnit;

                i = 0;
                int selectedIndex = 0;

                // Same walk for the type: "rain" gives 0, "snow" gives 1, and so on in enum order.
                foreach (var field in Enum.GetValues(typeof(Precipitation.Precipitations_type)))
                {
                    if (currentPrecipitation.precipitations_type == field.ToString())
                    {
                        selectedIndex = i;
                    }
                    i++;
                }

                pickerType.SelectedIndex = selectedIndex;

                // The read-only labels show the translated picker text, not the raw code.
                labelTypeValue.Text = pickerType.Items[pickerType.SelectedIndex];
                labelUnitValue.Text = pickerUnit.Items[pickerUnit.SelectedIndex];

                labelTitle.Text = currentPrecipitation.dated_at.ToString(currentUser.dateFormat);
                entryValue.Text = currentPrecipitation.value.ToString();
                labelValueValue.Text = currentPrecipitation.value.ToString();
                labelDateValue.Text = currentPrecipitation.dated_at.ToString(currentUser.dateFormat);
                entryComments.Text = currentPrecipitation.comments;
                labelCommentsValue.Text = currentPrecipitation.comments;

                // Returns to read-only mode; Edit reappears only when writePermission is set.
                blockObjects();
            }
        }

        /// <summary>
        /// Only switches the form to edit mode; nothing is saved until Save is pressed.
        /// </summary>
        private void ButtonEdit_Clicked(object sender, EventArgs e)
        {
            unblockObjects();
        }

        /// <summary>
        /// Read-only mode hides each input and shows its matching value label. Save is hidden and
        /// Edit follows writePermission; unblockObjects is its mirror.
        /// </summary>
        public void blockObjects()
        {
            entryValue.IsVisible = false;
            labelValueValue.IsVisible = true;
            pickerType.IsVisible = false;
            labelTypeValue.IsVisible = true;
            pickerUnit.IsVisible = false;
            labelUnitValue.IsVisible = true;
            pickerDate.IsVisible = false;
            labelDateValue.IsVisible = true;
            entryComments.IsVisible = false;
            labelCommentsValue.IsVisible = true;
            buttonSave.IsVisible = false;
            buttonEdit.IsVisible = writePermission;
        }

        /// <summary>
        /// Edit mode shows the inputs and Save and hides the value labels; Edit stays hidden while
        /// editing.
        /// </summary>
        public void unblockObjects()
        {
            entryValue.IsVisible = true;
            labelValueValue.IsVisible = false;
            pickerType.IsVisible = true;
            labelTypeValue.IsVisible = false;
            pickerUnit.IsVisible = true;
            labelUnitValue.IsVisible = false;
            pickerDate.IsVisible = true;
            labelDateValue.IsVisible = false;
            entryComments.IsVisible = true;
            labelCommentsValue.IsVisible = false;
            buttonSave.IsVisible = true;
            buttonEdit.IsVisible = false;
        }

        /// <summary>
        /// Runs each time the page is shown: rebuilds both pickers and their code lists, loads the
        /// record into inputs and labels, reattaches the button handlers and locks the form.
        /// </summary>
        protected override void OnAppearing()
        {

            using (var dataAccess = new DataAccess())
            {
                int i = 0;
                int selectedIndexUnit = 0;
                // Clearing the picker and listUnit together keeps them the same length and order
                // when the page appears again; without it items would be appended twice.
                pickerUnit.Items.Clear();
                listUnit.Clear();
                foreach (var field in Enum.GetValues(typeof(Precipitation.Measurement_unit)))
                {
                    // The key ends in the enum name, for example measurement_units.mm; an empty
                    // translation falls back to the name itself.
                    string field_text = dataAccess.GetTranslationText(language, "activerecord.attributes.precipitation/measurement_units." + field.ToString());

                    if (field_text == string.Empty)
                    {
                        field_text = field.ToString();
                    }

                    pickerUnit.Items.Add(field_text);

                    // A measurement_unit matching no enum name leaves index 0, so the first unit
                    // is preselected and would be saved on the next Save.
                    if (currentPrecipitation.measurement_unit == field.ToString())
                    {
                        selectedIndexUnit = i;
                    }
                    i++;
                    listUnit.Add(field.ToString());
                }
                pickerUnit.SelectedIndex = selectedIndexUnit;

                labelUnitValue.Text = pickerUnit.Items[pickerUnit.SelectedIndex];

                i = 0;
                int selectedIndex = 0;
                pickerType.Items.Clear();
                listType.Clear();
                foreach (var field in Enum.GetValues(typeof(Precipitation.Precipitations_type)))
                {

                    // Same translated-text-with-fallback pattern as the units, keyed by the type's
                    // enum name.
                    string field_text = dataAccess.GetTranslationText(language, "activerecord.attributes.precipitation/precipitations_types." + field.ToString());

                    if (field_text == string.Empty)
                    {
                        field_text = field.ToString();
                    }

                    pickerType.Items.Add(field_text);

                    if (currentPrecipitation.precipitations_type == field.ToString())
                    {
                        selectedIndex = i;
                    }
                    i++;
                    listType.Add(field.ToString());
                }
                pickerType.SelectedIndex = selectedIndex;

                labelTypeValue.Text = pickerType.Items[pickerType.SelectedIndex];
            }


            entryValue.Text = currentPrecipitation.value.ToString();
            labelValueValue.Text = currentPrecipitation.value.ToString();
            labelDateValue.Text = currentPrecipitation.dated_at.ToString(currentUser.dateFormat);
            // The date picker gets the stored date, so Save writes it back unchanged unless the
            // user picks another.
            pickerDate.Date = currentPrecipitation.dated_at;
            entryComments.Text = currentPrecipitation.comments;
            labelCommentsValue.Text = currentPrecipitation.comments;

            // Detaching before attaching keeps exactly one subscription per button even though
            // OnAppearing can run many times; removing a handler that is not attached does
            // nothing.
            buttonEdit.Clicked -= ButtonEdit_Clicked;
            buttonSave.Clicked -= ButtonSave_Clicked;
            buttonEdit.Clicked += ButtonEdit_Clicked;
            buttonSave.Clicked += ButtonSave_Clicked;

            // The page always opens read-only, with Edit visibility taken from writePermission set
            // in the constructor.
            blockObjects();
        }
    }
}
