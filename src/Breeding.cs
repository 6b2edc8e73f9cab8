/*
 * Defines the locally stored breeding record for an animal and the validator that decides whether
 * a new or edited record is saved. The record's computed properties each open their own DataAccess
 * on every read to fetch the animal's icon, RP number, formatted service date, translated
 * lactation caption and lactation count. The validator checks existing records for the same animal
 * and fills in the missing service or calving date from the species' pregnancy length. It then
 * inserts or updates the record and appends a BreedingLog entry describing the state change.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System.Net.Http;
using System.Net.Http.Headers;
using Com.OneSignal;
using SQLite.Net;
using Newtonsoft.Json.Linq;
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace SyreLin
{
	public class Breeding
	{
		/// <summary>
		/// Local key assigned on insert, kept apart from id; the validator copies both into the log
		/// entry as breeding_idApp and breeding_id.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int idApp { get; set; }
		public int id { get; set; }
		public DateTime service_at { get; set; }
		public string breeding_method { get; set; }
		public string in_charge { get; set; }
		public string comments { get; set; }
		/// <summary>
		/// Holds a Status member name as text; the validator compares it against
		/// Status.X.ToString(), so stored values must match those names exactly.
		/// </summary>
		public string status { get; set; }
		public DateTime calving_at { get; set; }
		public string gender { get; set; }
		/// <summary>
		/// Nullable on purpose: the validator's duplicate check runs only when this is exactly
		/// false, so both null and true skip it.
		/// </summary>
		public bool? end_of_lactancy { get; set; }
		public DateTime createdAtApp { get; set; }
		public DateTime updatedAtApp { get; set; }
		public DateTime updated_at { get; set; }
		public int animal_id { get; set; }
		public int animal_idApp { get; set; }
		public int owner_id { get; set; }
		public int genetic_resource_id { get; set; }
		public int genetic_resource_idApp { get; set; }

		/// <summary>
		/// Any exception from the lookup is swallowed and yields an empty icon string.
		/// </summary>
		public string animal_icon
		{
			get{
				try {
					using (DataAccess data = new DataAccess ()) 
					{
						return data.GetAnimalIcon (animal_idApp);
					}
				} catch (Exception ex) {
					string msg = ex.Message;
					return string.Empty;
				}
			}
		}
		/// <summary>
		/// Unlike animal_icon, a failing lookup here propagates to the caller.
		/// </summary>
		public string rp_number
		{
			get{
				using (DataAccess data = new DataAccess ()) {
					return data.GetRpNumber (animal_idApp);
				}
			}
		}
		public bool for_delete { get; set;}

		public string service_at_format
		{
			get{
				try {
					using (DataAccess dataaccess = new DataAccess ()) {
						string format = string.Empty;
						var d = service_at;
						// The pattern comes from the owner's settings keyed by owner_idApp; a
						// failure gives an empty string rather than a default format.
						format = service_at.ToString (dataaccess.dateFormat (owner_idApp));
						return format;
					}
				} catch (Exception ex) {
					string msg = ex.Message;
					return string.Empty;
				}
			}
		}

		public string text_lactancy{
			get
			{
				string text = string.Empty;
				using (DataAccess data = new DataAccess ()) 
				{
					// Needs Global.globalCurrentUser to be set; an empty translation falls back to
					// the English caption below.
					text = data.GetTranslationText (Global.globalCurrentUser.language, "breedings.messages.days_in_milk");
				}
				if (text == string.Empty) {
					text = "days in milk";
				}
				return text;
			}
		}

		public int lactancy
		{
			get{
				using (DataAccess data = new DataAccess ()) {
					// A missing animal gives 0; a nonzero count is shifted by one, so 2 becomes 3
					// while 0 stays 0.
					int lact = data.GetAnimal (animal_idApp)?.Lactancy () ?? 0;
					if (lact != 0) {
						lact = lact + 1;
					}
					return lact;
				}
			}
		}

		/// <summary>
		/// Links the record to its local User row, which the ManyToOne navigation below is loaded
		/// from.
		/// </summary>
		[ForeignKey (typeof (User))]
		public int owner_idApp { get; set; }

		[ManyToOne]
		public User User { get; set; }



		/// <summary>
		/// Wrapper whose single breeding property matches a JSON object nesting one record under
		/// that name.
		/// </summary>
		public class RootObject
		{
			public Breeding breeding { get; set; }

		}
		public enum Status
		{
			service,
			infertile_service,
			pregnant,
			calving,
			calving_problems,
			abortion
		}

		public enum Gender
		{
			undefined,
			female,
			male,
			twins_male,
			twins_female,
			twins_male_female,
			dead_male,
			dead_female


		}
		public enum Breeding_method
		{
			undefined,
			natural,
			artificial
		}



	}

	public class BreedingValidates{
		/// <summary>
		/// All work happens in the constructor; a rejected record is silently neither saved nor
		/// logged, and no result is returned.
		/// </summary>
		public BreedingValidates (Breeding lastBreeding, Breeding newBreeding)
		{
			try {
				/*
				 * Metodo para garantizar que no se carguen dos servicios estando uno 
				 * en curso de prenez ó dos partos estando uno en curso de lactancia.
				 */
				bool isInsert = true;
				if (newBreeding.end_of_lactancy == false) {
					using (DataAccess da = new DataAccess ()) {
						
						var list = da.checkBreedingsDuplicates (newBreeding.idApp, newBreeding.animal_id, newBreeding.owner_id);

						// Only the first returned record is checked: an open service or pregnancy
						// blocks any new record, and an open calving blocks only another calving.
						if (list.Count > 0) {
							var item = list.First ();
							if (item.status == "service" || item.status == "pregnant") {
								isInsert = false;
							}
							else if (item.status == "calving" || item.status == "calving_problems") {
								if (newBreeding.status == "calving" || newBreeding.status == "calving_problems") {
									isInsert = false;
								}
							}
						}
					}
				}

				if (isInsert) {
					var newState = string.Empty;
					string oldState = null;
					Animal animal = new Animal ();
					Species species = new Species();
					using (DataAccess dataaccess = new DataAccess ()) 
					{			
						// Looks the animal up by local key, then by id; with no animal the species
						// falls back to cow.
						animal = dataaccess.GetAnimal(newBreeding.animal_idApp);
						if (animal == null) {
							animal = dataaccess.GetAnimalValbetra (newBreeding.animal_id);
						}

						//se guarda la especue para obtener la info de pregnacy
						if (animal == null) {
							species = dataaccess.current_spec (newBreeding.owner_id, "cow");
						} else {
							species = dataaccess.current_spec (newBreeding.owner_id, animal.species_type);
						}
							
						// Non-calving statuses get calving_at = service_at + pregnacy days, e.g. 1
						// March plus 280 days gives 6 December.
						if (newBreeding.status == Breeding.Status.calving.ToString () || newBreeding.status == Breeding.Status.abortion.ToString () || newBreeding.status == Breeding.Status.calving_problems.ToString ()) {

						} else {
							newBreeding.calving_at = newBreeding.service_at.AddDays (species.pregnacy);

						}

						// Calving-type statuses get service_at back-computed from calving_at; a
						// status outside both groups takes both branches and service_at returns to
						// its start value.
						if (newBreeding.status == Breeding.Status.service.ToString () || newBreeding.status == Breeding.Status.pregnant.ToString ()|| newBreeding.status == Breeding.Status.infertile_service.ToString ()) {

						} else {
							newBreeding.service_at = newBreeding.calving_at.AddDays (-species.pregnacy);
						}
						newState = newBreeding.status;
					}
						
						newState = newBreeding.status;

						var result = false;
						// Only a change to true logs end_of_lactancy; a change to false or null
						// keeps the status as the logged state.
						if(lastBreeding.end_of_lactancy != newBreeding.end_of_lactancy){
							result = true;
							if (newBreeding.end_of_lactancy == result) {
								newState = "end_of_lactancy";
							}
						}

						// previous_state stays null unless the status itself changed.
						if(lastBreeding.status != newBreeding.status){
							oldState = lastBreeding.status;
						}


						// Service states date the log by service_at, calving states by calving_at,
						// and end_of_lactancy by the local current time.
						DateTime fechaLog;
						if (newState == Breeding.Status.service.ToString ()
						|| newState == Breeding.Status.pregnant.ToString () 
						|| newState == Breeding.Status.infertile_service.ToString ()
						) {
							fechaLog = newBreeding.service_at;
						} else if (newState == Breeding.Status.calving.ToString () || newState == Breeding.Status.calving_problems.ToString () || newState == Breeding.Status.abortion.ToString ()) {
							fechaLog = newBreeding.calving_at;
						} else {
							fechaLog = DateTime.Now;
						}

						BreedingLog breedinglog = new BreedingLog () {
							dated_at = fechaLog,
							previous_state = oldState,
							current_state = newState,
							owner_id = newBreeding.owner_id,
							owner_idApp = newBreeding.owner_idApp,
							animal_id = newBreeding.animal_id,
							breeding_id = newBreeding.id,
							breeding_idApp = newBreeding.idApp,
							createdAtApp = DateTime.UtcNow,
							updatedAtApp = DateTime.UtcNow
						};
						using (DataAccess dataaccess = new DataAccess ()) 
					{
						// An idApp of 0 on the previous record means a new one; the log was built
						// with the old key, so it is refreshed after insert fills idApp.
						if (lastBreeding.idApp == 0) {
							newBreeding.createdAtApp = DateTime.UtcNow;
							dataaccess.InsertBreeding(newBreeding);
							breedinglog.breeding_idApp = newBreeding.idApp;
						} 
						else 
						{
							dataaccess.updateBreeding(newBreeding);
						}
						// The log is written on both paths, always after the record itself.
						dataaccess.InsertBreedingLog(breedinglog);
					}
				}
			} catch (Exception ex) {
				string error = ex.Message;
				throw;
			}
		}
	}

}
