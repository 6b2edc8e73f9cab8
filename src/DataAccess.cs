/*
 * Keeps one SQLite connection to the local SyreLin.db3 file and gives the app typed reads, writes
 * and deletes for users, farms, herds, animals, milk controls and their details, breedings,
 * weighings, heats, events, rain records, grants, notes and translations. The constructor opens
 * the file in the folder named by the platform IConfig and ensures each table exists. Every other
 * method then works through the same connection field. Records carry two keys, idApp and id, and
 * two owner keys, owner_idApp and owner_id; methods with App in their name mostly filter on the
 * first of each pair and those with Valbetra on the second. Bulk inserts of RootObject wrappers
 * each run in one transaction, and the Updated queries return rows changed since a given sync time
 * for upload.
 */
using System;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using SQLite.Net;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Newtonsoft.Json.Linq;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensions;
using System.IO;


namespace SyreLin
{
	public class DataAccess : IDisposable
	{
		/// <summary>
		/// The single connection that every method in the class reads and writes through; it is
		/// opened once in the constructor and kept for the lifetime of the object.
		/// </summary>
		SQLiteConnection connection;

		/// <summary>
		/// Resolves IConfig through the Xamarin.Forms DependencyService, opens SyreLin.db3 in its
		/// DirectoryDB folder and runs CreateTable for each of the 25 model types. In sqlite-net,
		/// CreateTable creates a table that does not exist yet and adds missing columns to one that
		/// does. Running it on every construction therefore brings an older database file in line
		/// with the current model classes without dropping any rows.
		/// </summary>
		public DataAccess()
		{
			// Get returns the implementation registered for the running platform, so an IConfig
			// implementation must be registered before any DataAccess is created. It supplies both
			// the SQLite platform binding and the folder.
			var config = DependencyService.Get<IConfig>();
			// The file name is fixed, so every DataAccess instance on a device opens the same
			// database file.
			connection = new SQLiteConnection(config.Platform, Path.Combine(config.DirectoryDB, "SyreLin.db3"));
			connection.CreateTable<Language>();
			connection.CreateTable<FarmProfile>();
			connection.CreateTable<Country>();
			connection.CreateTable<Farm>();
			connection.CreateTable<Paddock>();
			connection.CreateTable<UserGrant>();
			connection.CreateTable<Herd>();
			connection.CreateTable<User>();
			connection.CreateTable<ApiLog>();
			connection.CreateTable<Translation>();
			connection.CreateTable<Species>();
			connection.CreateTable<AnimalControl>();
			connection.CreateTable<Animal>();
			connection.CreateTable<ControlDetail>();
			connection.CreateTable<Heat>();
			connection.CreateTable<GeneticResource>();
			connection.CreateTable<Precipitation>();
			connection.CreateTable<AnimalEvent>();
			connection.CreateTable<Weighing>();
			connection.CreateTable<Breeding>();
			connection.CreateTable<BreedingLog>();
			connection.CreateTable<Pedometry>();
			connection.CreateTable<HerdDetail>();
			connection.CreateTable<AnimalDetail>();
			connection.CreateTable<Note>();
		}

		/// <summary>
		/// Repeats the constructor's table list so the schema can be rebuilt on the same connection
		/// after deleteDB. Both methods cover the same 25 tables, so calling deleteDB and then
		/// createDB leaves each table present and empty.
		/// </summary>
		public void createDB()
		{
			connection.CreateTable<Language>();
			connection.CreateTable<FarmProfile>();
			connection.CreateTable<Country>();
			connection.CreateTable<Farm>();
			connection.CreateTable<Paddock>();
			connection.CreateTable<UserGrant>();
			connection.CreateTable<Herd>();
			connection.CreateTable<User>();
			connection.CreateTable<ApiLog>();
			connection.CreateTable<Translation>();
			connection.CreateTable<Species>();
			connection.CreateTable<AnimalControl>();
			connection.CreateTable<Animal>();
			connection.CreateTable<ControlDetail>();
			connection.CreateTable<Heat>();
			connection.CreateTable<GeneticResource>();
			connection.CreateTable<Precipitation>();
			connection.CreateTable<AnimalEvent>();
			connection.CreateTable<Weighing>();
			connection.CreateTable<Breeding>();
			connection.CreateTable<BreedingLog>();
			connection.CreateTable<Pedometry>();
			connection.CreateTable<HerdDetail>();
			connection.CreateTable<AnimalDetail>();
			connection.CreateTable<Note>();
		}

		/// <summary>
		/// Drops the same 25 tables that createDB creates, together with all their rows. Until
		/// createDB runs or a new DataAccess is constructed, any method that touches these tables
		/// gets a missing-table error from SQLite.
		/// </summary>
		public void deleteDB()
		{
			connection.DropTable<User>();
			connection.DropTable<Species>();
			connection.DropTable<Language>();
			connection.DropTable<FarmProfile>();
			connection.DropTable<Country>();
			connection.DropTable<Paddock>();
			connection.DropTable<Farm>();
			connection.DropTable<ApiLog>();
			connection.DropTable<Translation>();
			connection.DropTable<UserGrant>();
			connection.DropTable<Animal>();
			connection.DropTable<AnimalControl>();
			connection.DropTable<ControlDetail>();
			connection.DropTable<Weighing>();
			connection.DropTable<Heat>();
			connection.DropTable<Herd>();
			connection.DropTable<Breeding>();
			connection.DropTable<BreedingLog>();
			connection.DropTable<GeneticResource>();
			connection.DropTable<AnimalEvent>();
			connection.DropTable<Precipitation>();
			connection.DropTable<Pedometry>();
			connection.DropTable<HerdDetail>();
			connection.DropTable<AnimalDetail>();
			connection.DropTable<Note>();
		}

		#region stored procedures

		/// <summary>
		/// Returns every animal whose herd_idApp matches, with no ordering and no paging.
		/// getAnimalsByHerdPagination is the paged form, and it also matches on herd_id.
		/// </summary>
		public List<Animal> HerdShow_GetAnimals(int herdIdApp)
		{
			var result = connection.Query<Animal>("Select * from Animal where herd_idApp = ?", herdIdApp);
			return result;
		}

		/// <summary>
		/// Returns one page of up to 50 animals of a herd, ordered by rp_number. Example:
		/// herd_idApp 4, herd_id 0 and offset 100 produce args {4, 100} and return rows 101 to 150.
		/// With herd_id 9, the filter becomes (herd_idApp = ? or herd_id = ?) and args become {4,
		/// 9, 100}.
		/// </summary>
		public List<Animal> getAnimalsByHerdPagination(int herd_idApp, int herd_id, int offset)
		{
			var or = string.Empty;
			var args = new object[] { herd_idApp, offset };
			// A herd_id of zero is left out of the filter, because matching herd_id = 0 would also
			// return every animal whose herd_id column holds zero.
			if(herd_id != 0)
			{
				or = "or herd_id = ?";
				args = new object[] { herd_idApp, herd_id, offset };
			}
			// The args array has to follow the placeholder order in this string: herd_idApp, then
			// herd_id when present, then the offset for the limit clause.
			var result = connection.Query<Animal>("Select * from Animal where (herd_idApp = ? "+or+") order by rp_number limit 50 offset ?", args);
			return result;
		}

		/// <summary>
		/// Pages an owner's controls 20 at a time, newest date first. The filter is on owner_idApp,
		/// so the caller passes the app-side user key.
		/// </summary>
		public List<AnimalControl> getControlsPagination(int user_idApp, int offset)
		{
			var result = connection.Query<AnimalControl>("Select * from AnimalControl where owner_idApp = ? order by date DESC limit 20 offset ?", user_idApp, offset);
			return result;
		}

		/// <summary>
		/// Uses the same two-key paging as getAnimalsByHerdPagination for the details of one
		/// control. It returns 50 rows per page ordered by id and matches animal_control_idApp,
		/// plus animal_control_id only when that id is non-zero.
		/// </summary>
		public List<ControlDetail> getAnimalsByControlPagination(int animal_control_idApp, int animal_control_id, int offset)
		{
			var or = string.Empty;
			var args = new object[] { animal_control_idApp, offset };
			if (animal_control_id != 0)
			{
				or = "or animal_control_id = ?";
				args = new object[] { animal_control_idApp, animal_control_id, offset };
			}
			var result = connection.Query<ControlDetail>("Select * from ControlDetail where (animal_control_idApp = ? " + or + ") order by id limit 50 offset ?", args);
			return result;
		}

		/// <summary>
		/// Loads only species_type for the animal with the given id. The animal must exist, because
		/// the value is read directly from the first row of the result.
		/// </summary>
		public string getAnimalSpecies(int animal_id)
		{
			var animal = connection.Query<Animal>("Select species_type from Animal where id = ?", animal_id).FirstOrDefault();
			var species = animal.species_type;
			return species;
		}


		/// <summary>
		/// Finds the species for one owner_id whose code equals the given species_type string, or
		/// null when that owner has no such code.
		/// </summary>
		public Species current_spec(int owner_idValbetra, string species_type)
		{
			var result = connection.Query<Species>("Select * from Species WHERE owner_id = ? and code = ? ", owner_idValbetra, species_type).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Treats a farm_id of 0 as "no farm" and returns the herds of the owner, matched by
		/// owner_idApp, that carry that value.
		/// </summary>
		public List<Herd> getHerdsWithoutFarm(int ownerIdApp)
		{
			var result = connection.Query<Herd>("Select * from Herd where farm_id = ? and owner_idApp = ?",0, ownerIdApp);
			return result;
		}

		/// <summary>
		/// Drops the whole ApiLog table instead of deleting its rows. createDB or a new DataAccess
		/// must recreate the table before InsertApiLog, UpdateApiLog or LastApiLog can be used
		/// again.
		/// </summary>
		public void deleteApiLog()
		{
			connection.DropTable<ApiLog>();
		}

		/// <summary>
		/// Counts a herd's animals by loading only their idApp column and counting the returned
		/// list in memory. Returns 0 when the herd has no animals.
		/// </summary>
		public int HerdIndex_CantAnimals(int herdIdApp)
		{
			var result = connection.Query<Animal>("Select idApp from Animal where herd_idApp = ?", herdIdApp).Count();
			return result;
		}

		/// <summary>
		/// Returns all controls of an owner, matched by owner_idApp, newest date first and without
		/// paging.
		/// </summary>
		public List<AnimalControl> AnimalControlIndex_GetAnimalControls(int ownerIdApp)
		{
			var result = connection.Query<AnimalControl>("Select * from AnimalControl where owner_idApp = ? order by date desc", ownerIdApp);
			return result;
		}

		/// <summary>
		/// Returns every detail of one control matched by animal_control_idApp, and also by
		/// animal_control_id when that key is non-zero.
		/// </summary>
		public List<ControlDetail> AnimalControlShow_GetControlDetails(int animalControlIdApp, int animalControlId)
		{
			var orAnimalControlId = string.Empty;

			if (animalControlId != 0) { orAnimalControlId = "or animal_control_id = ?"; }

			var result = connection.Query<ControlDetail>("Select * from ControlDetail where (animal_control_idApp = ? " + orAnimalControlId + ")", animalControlIdApp, animalControlId);
			return result;
		}

		/// <summary>
		/// Removes everything stored locally for one user, matched by the user's id column. Each
		/// table is cleared with a DELETE run through Query, and the empty result is discarded.
		/// ApiLog is matched on user_id instead of owner_id. The statements run one by one with no
		/// enclosing transaction, so an exception part-way leaves the tables before it already
		/// cleared.
		/// </summary>
		public void deleteAllData(int currentUserID)
		{
			connection.Query<Animal>("Delete from Animal where owner_id = ?", currentUserID);
			connection.Query<AnimalControl>("Delete from AnimalControl where owner_id = ?", currentUserID);
			connection.Query<ControlDetail>("Delete from ControlDetail where owner_id = ?", currentUserID);
			connection.Query<Weighing>("Delete from Weighing where owner_id = ?", currentUserID);
			connection.Query<Heat>("Delete from Heat where owner_id = ?", currentUserID);
			connection.Query<Herd>("Delete from Herd where owner_id = ?", currentUserID);
			connection.Query<Breeding>("Delete from Breeding where owner_id = ?", currentUserID);
			connection.Query<BreedingLog>("Delete from BreedingLog where owner_id = ?", currentUserID);
			connection.Query<GeneticResource>("Delete from GeneticResource where owner_id = ?", currentUserID);
			connection.Query<AnimalEvent>("Delete from AnimalEvent where owner_id = ?", currentUserID);
			connection.Query<Precipitation>("Delete from Precipitation where owner_id = ?", currentUserID);
			connection.Query<Pedometry>("Delete from Pedometry where owner_id = ?", currentUserID);
			connection.Query<ApiLog>("Delete from ApiLog where user_id = ?", currentUserID);
			connection.Query<Farm>("Delete from Farm where owner_id = ?", currentUserID);
			connection.Query<UserGrant>("Delete from UserGrant where owner_id = ?", currentUserID);

			// Notes are keyed by the app-side owner, so the user's idApp must be read before the
			// User row is deleted two lines below. Reversing these steps would make GetUser return
			// nothing. The user row must therefore still exist when this method is called.
			var user = GetUser(currentUserID);
			var idApp = user.idApp;
			connection.Query<Note>("Delete from Note where owner_idApp = ?", idApp);
			connection.Query<User>("Delete from User where id = ?", currentUserID);
		}

		/// <summary>
		/// Clears every ControlDetail row whose id is non-zero, together with the ApiLog entries
		/// recorded under the process name ControlDetail. Detail rows with id 0 are kept.
		/// </summary>
		public void deleteAllControlDetails()
		{
			connection.Query<ControlDetail>("Delete from ControlDetail where id != 0");
			connection.Query<ControlDetail>("Delete from ApiLog where ProcessName = ?", "ControlDetail");
		}
		#endregion

		#region Precipitation

		/// <summary>
		/// Returns the precipitation records of one owner, matched by owner_idApp, with the most
		/// recent dated_at first.
		/// </summary>
		public List<Precipitation> GetPrecipitationsApp(int currentUserId)
		{
			var result = connection.Query<Precipitation>("Select * from Precipitation where owner_idApp = ? order by dated_at desc", currentUserId);
			return result;   
		}

		public Precipitation GetPrecipitationApp(int idApp)
		{
			// SQLite table names are case-insensitive, so the lowercase name here resolves to the
			// Precipitation table.
			var result = connection.Query<Precipitation>("Select * from precipitation where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		public Precipitation GetPrecipitationValbetra(int idValbetra)
		{
			var result = connection.Query<Precipitation>("Select * from precipitation where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		public void InsertPrecipitation(Precipitation precipitation)
		{
			connection.Insert(precipitation);
		}

		/// <summary>
		/// Inserts the precipitation carried by each RootObject wrapper; the wrapper objects
		/// themselves are not stored. All inserts run in one RunInTransaction call. sqlite-net
		/// rolls the transaction back and rethrows if any insert fails, so either the whole batch
		/// is stored or none of it is. An empty list commits nothing.
		/// </summary>
		public void insertPrecipitations(List<Precipitation.RootObject> collection)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in collection)
				{
					connection.Insert(item.precipitation);
				}
			});
		}

		public void UpdatePrecipitation(Precipitation precipitation)
		{
			connection.Update(precipitation);
		}

		public void DeletePrecipitation(Precipitation precipitation)
		{
			connection.Delete(precipitation);
		}

		/// <summary>
		/// Sums the value of the owner's records of type "rain" dated on or after date; records of
		/// any other precipitations_type are ignored. The owner is matched through owner_id, the
		/// user's id column. Example: rain records of 10 and 5.5 after the date, plus one record of
		/// another type, give 15.5.
		/// </summary>
		public double PrecipitationSumValue(DateTime date, User currentUser)
		{
			var query = connection.Table<Precipitation>().Where(p => p.owner_id == currentUser.id && p.dated_at >= date && p.precipitations_type == "rain");
			var result = query.Sum(p => p.value);

			return result;
		}

		/// <summary>
		/// Uses the same rain filter and sum as PrecipitationSumValue, but bounds dated_at on both
		/// sides, from date1 to date2 inclusive.
		/// </summary>
		public double PrecipitationSumMonth(DateTime date1, DateTime date2, User currentUser)
		{
			var query = connection.Table<Precipitation>().Where(p => p.owner_id == currentUser.id && p.dated_at >= date1 && p.dated_at <= date2 && p.precipitations_type == "rain");
			var result = query.Sum(p => p.value);

			return result;
		}

		/// <summary>
		/// Runs the same query as PrecipitationSumValue. The span summed is set only by the lower
		/// date bound passed in.
		/// </summary>
		public double PrecipitationSumYear(DateTime date, User currentUser)
		{
			var query = connection.Table<Precipitation>().Where(p => p.owner_id == currentUser.id && p.dated_at >= date && p.precipitations_type == "rain");
			var result = query.Sum(p => p.value);

			return result;
		}

		#endregion

		#region AnimalEvent

		public void InsertAnimalEvent(AnimalEvent animalEvent)
		{
			connection.Insert(animalEvent);
		}

		/// <summary>
		/// Inserts the wrapped animal events as one batch in a single transaction, in the same way
		/// as insertPrecipitations.
		/// </summary>
		public void insertAnimalEvents(List<AnimalEvent.RootObject> collection)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in collection)
				{
					connection.Insert(item.animal_event);
				}
			});
		}

		public void UpdateAnimalEvent(AnimalEvent animalEvent)
		{
			connection.Update(animalEvent);
		}
		/// <summary>
		/// Returns every event row for all owners, with no filter.
		/// </summary>
		public List<AnimalEvent> getAnimalEventAll()
		{
			var result = connection.Query<AnimalEvent>("select * from AnimalEvent").ToList();
			return result;
		}
		/// <summary>
		/// Returns the events currently running for the animals of one herd. Events are joined to
		/// animals by rp_number within the same owner_idApp, so the match does not depend on the id
		/// columns. An event counts as current when its date is at or before the present UTC
		/// instant and its end_date is today or later. Results are ordered by event_type.
		/// </summary>
		public List<AnimalEvent> GetAnimalEventCurrentByHerd(Herd herd)
		{
			var result = connection.Query<AnimalEvent>("SELECT ae.* from AnimalEvent ae INNER JOIN Animal a ON a.rp_number = ae.rp_number and a.owner_idApp = ae.owner_idApp where ae.date <= ? and end_date >= ? and a.herd_idApp = ? order by ae.event_type", DateTime.UtcNow, DateTime.Today, herd.idApp).ToList();
			return result;
		}

		/// <summary>
		/// Counts current events for a herd using the id keys throughout: event to animal by
		/// animal_id, and animal to herd by herd_id. The date window is the same as in
		/// GetAnimalEventCurrentByHerd. Only idApp is selected, since just the number of rows is
		/// used.
		/// </summary>
		public int GetAnimalEventCurrentByHerdCant(int herd_id)
		{
			var result = connection.Query<AnimalEvent>("SELECT ae.idApp from AnimalEvent ae INNER JOIN Animal a ON a.id = ae.animal_id INNER JOIN Herd h ON h.id = a.herd_id where ae.date <= ? and end_date >= ? and h.id = ? order by ae.event_type", DateTime.UtcNow, DateTime.Today, herd_id).ToList();

			if (result == null){return 0;}

			return result.Count();
		}

		public List<AnimalEvent> GetAnimalEvents(int currentUserIdValbetra)
		{
			var result = connection.Query<AnimalEvent>("Select * from AnimalEvent where owner_id = ?", currentUserIdValbetra);
			return result;
		}

		public AnimalEvent GetAnimalEvent(int idApp)
		{
			var result = connection.Query<AnimalEvent>("Select * from AnimalEvent where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		public AnimalEvent GetAnimalEventValbetra(int idValbetra)
		{
			var result = connection.Query<AnimalEvent>("Select * from AnimalEvent where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		public void DeleteAnimalEvent(AnimalEvent animalEvent)
		{
			connection.Delete(animalEvent);
		}

		#endregion

		#region UserGrant

		public void InsertUserGrant(UserGrant userGrant)
		{
			connection.Insert(userGrant);
		}

		/// <summary>
		/// Inserts the wrapped user grants as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertUserGrants(List<UserGrant.RootObject> collection)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in collection)
				{
					connection.Insert(item.user_grant);
				}
			});
		}

		public void UpdateUserGrant(UserGrant userGrant)
		{
			connection.Update(userGrant);
		}

		/// <summary>
		/// Returns the grants the user owns, matched by owner_id, in ascending id order.
		/// </summary>
		public List<UserGrant> GetUserGrants(int currentUserId)
		{
			var result = connection.Table<UserGrant>().Where(ug => ug.owner_id == currentUserId).OrderBy(g => g.id).ToList();
			return result;
		}

		public UserGrant GetUserGrant(int idValbetra)
		{
			var result = connection.Table<UserGrant>().FirstOrDefault(ug => ug.id == idValbetra);
			return result;
		}

		public UserGrant GetUserGrantApp(int idApp)
		{
			var result = connection.Table<UserGrant>().FirstOrDefault(ug => ug.idApp == idApp);
			return result;
		}

		/// <summary>
		/// Returns the grant that one owner gave one recipient for a given feature string, or null
		/// when there is none. If several rows match, SQLite returns one of them first and that one
		/// is used.
		/// </summary>
		public UserGrant GetUserGrantByFeature(int owner_id, int recipient_id, string feature)
		{
			var result = connection.Query<UserGrant>("Select * from UserGrant where owner_id = ? and recipient_id = ? and feature = ?", owner_id, recipient_id, feature).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Returns one grant for each other owner who granted anything to the current user; the
		/// user's own grants are left out. Because GROUP BY owner_id has no aggregate, SQLite fills
		/// the other columns from one row of each group, so the feature on a returned grant can be
		/// any of that owner's grants.
		/// </summary>
		public List<UserGrant> GetUsersWithPermissions(User currentUser)
		{
			var result = connection.Query<UserGrant>("Select * from UserGrant where recipient_id = ? and owner_id != ? group by owner_id", currentUser.id, currentUser.id).ToList();
			return result;
		}

		public List<UserGrant> GetUsersGrantsAll()
		{
			var result = connection.Query<UserGrant>("Select * from UserGrant ").ToList();
			return result;
		}

		/// <summary>
		/// Unlike GetUsersWithPermissions, this keeps every matching grant row, so an owner who
		/// granted several features appears once per feature.
		/// </summary>
		public List<UserGrant> GetSyncUserGrants(User currentUser)
		{
			var result = connection.Table<UserGrant>().Where(ug => ug.recipient_id == currentUser.id && ug.owner_id != currentUser.id).ToList();
			return result;
		}

		#endregion

		#region Farm

		public void InsertFarm(Farm farm)
		{
			connection.Insert(farm);
		}

		public List<Farm> GetFarmsApp(int currentUserIdApp)
		{
			var result = connection.Query<Farm>("Select * from Farm where owner_idApp = ?", currentUserIdApp);
			return result;
		}

		public void UpdateFarm(Farm farm)
		{
			connection.Update(farm);
		}

		public Farm GetFarmValbetra(int idValbetra)
		{
			var result = connection.Query<Farm>("Select * from Farm where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		public Farm GetFarmApp(int idApp)
		{
			var result = connection.Query<Farm>("Select * from Farm where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Sync read of farms matched by owner_id whose updatedAtApp is at or after lastSync. The
		/// column list is explicit, so Farm properties not named in it come back with their default
		/// values.
		/// </summary>
		public List<Farm> GetFarmsUpdatedValbetra(int currentUserIdValbetra, DateTime lastSync)
		{
			var result = connection.Query<Farm>("Select idApp, id, owner_idApp, owner_id, latitude, longitude, address, description, surface, name, updated_at, created_atApp, updated_atApp, country_id, state_id from Farm where owner_id = ? and updated_atApp >= ?", currentUserIdValbetra, lastSync);
			return result;
		}

		/// <summary>
		/// Same sync read as GetFarmsUpdatedValbetra, but the owner is matched by owner_idApp.
		/// </summary>
		public List<Farm> GetFarmsUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<Farm>("Select idApp, id, owner_idApp, owner_id, latitude, longitude, address, description, surface, name, updated_at, created_atApp, updated_atApp, country_id, state_id from Farm where owner_idApp = ? and updated_atApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		#endregion

		#region GeneticResource

		public void DeleteGeneticResource(GeneticResource geneticResource)
		{
			connection.Delete(geneticResource);
		}

		public void InsertGenetic(GeneticResource geneticResource)
		{
			connection.Insert(geneticResource);
		}

		/// <summary>
		/// Inserts the wrapped genetic resources as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertGeneticResources(List<GeneticResource.RootObject> collection)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in collection)
				{
					connection.Insert(item.genetic_resource);
				}
			});
		}
		public GeneticResource GetGeneticApp(int idApp)
		{
			var result = connection.Query<GeneticResource>("Select * from GeneticResource where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		public GeneticResource GetGeneticValbetra(int idValbetra)
		{
			var result = connection.Query<GeneticResource>("Select * from GeneticResource where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Loads only the columns the index list needs: keys, name, totalBreedings and the two
		/// effectiveness figures. All other fields keep their defaults, and sqlite-net Update
		/// writes every column, so these objects are not suited for UpdateGeneticResource.
		/// </summary>
		public List<GeneticResource> getGeneticsApp_Index(int currentUserIdApp)
		{
			var result = connection.Query<GeneticResource>("Select id, idApp, owner_id, owner_idApp, name, totalBreedings, breeding_effectiveness, calving_effectiveness from GeneticResource where owner_idApp = ?", currentUserIdApp);
			return result;
		}

		public List<GeneticResource> GetGeneticsValbetra(int currentUserIdValbetra)
		{
			var result = connection.Query<GeneticResource>("Select * from GeneticResource where owner_id = ?", currentUserIdValbetra);
			return result;
		}

		/// <summary>
		/// Matches either owner key, so rows that carry only one of the two keys still appear.
		/// </summary>
		public List<GeneticResource> GetGeneticsAppAndValbetra(int currentUserIdApp, int currentUserIdValbetra)
		{
			var result = connection.Query<GeneticResource>("Select * from GeneticResource where (owner_idApp = ? or owner_id = ?)", currentUserIdApp, currentUserIdValbetra);
			return result;
		}

		public List<GeneticResource> GetGeneticsApp(int currentUserIdApp)
		{
			var result = connection.Query<GeneticResource>("Select * from GeneticResource where owner_idApp = ?", currentUserIdApp);
			return result;
		}

		public void UpdateGeneticResource(GeneticResource geneticResource)
		{
			connection.Update(geneticResource);
		}
		#endregion

		#region AnimalControl

		public void InsertAnimalControl(AnimalControl animalControl)
		{
			connection.Insert(animalControl);
		}

		/// <summary>
		/// Inserts the wrapped controls as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertAnimalControls(List<AnimalControl.RootObject> collection)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in collection)
				{
					connection.Insert(item.animal_control);
				}
			});
		}

		/// <summary>
		/// Returns the owner's controls matched by owner_id, newest date first.
		/// </summary>
		public List<AnimalControl> GetAnimalControls(int currentUserId)
		{
			var result = connection.Query<AnimalControl>("Select * from AnimalControl where owner_id = ? order by date DESC", currentUserId);
			return result;
		}

		public void UpdateAnimalControl(AnimalControl animalControl)
		{
			connection.Update(animalControl);
		}

		/// <summary>
		/// Counts a control's details matched by animal_control_idApp or by animal_control_id. The
		/// "animal_control_id != 0" guard stops a control whose id is 0 from matching every other
		/// detail that also has 0 there. Example: idApp 7 with id 0 counts only rows whose
		/// animal_control_idApp is 7. idApp 7 with id 31 counts rows that carry either key, each
		/// row once.
		/// </summary>
		public int GetCantAnimalsAnimalControl(int animal_control_idApp, int animal_control_id)
		{
			var result = connection.Query<ControlDetail>("Select * from ControlDetail where (animal_control_idApp = ? or (animal_control_id = ? and animal_control_id != 0))", animal_control_idApp, animal_control_id).Count();
			return result;
		}

		public double GetAvgLtsAnimalControl(int animal_control_idApp, int animal_control_id)
		{
			// The average is aliased as total_value so that sqlite-net maps it onto a
			// ControlDetail, and an aggregate without GROUP BY returns one row. Example: totals of
			// 20, 24 and a null give 22, because rows with null totals are filtered out.
			var result = connection.Query<ControlDetail>("Select avg(total_value) as total_value from ControlDetail where (animal_control_idApp = ? or (animal_control_id = ? and animal_control_id != 0)) and total_value is not null", animal_control_idApp, animal_control_id).FirstOrDefault().total_value;	
			return result;
		}

		public double GetSumLtsAnimalControl(int animal_control_idApp, int animal_control_id)
		{
			// Uses the same two-key filter and alias mapping as GetAvgLtsAnimalControl. Example:
			// totals of 20 and 24 give 44.
			var result = connection.Query<ControlDetail>("Select sum(total_value) as total_value from ControlDetail where (animal_control_idApp = ? or (animal_control_id = ? and animal_control_id != 0))", animal_control_idApp, animal_control_id).FirstOrDefault().total_value;	
			return result;
		}

		/// <summary>
		/// Deletes the control row, then its details matched by idApp or by a non-zero id, so
		/// details stored under either key are removed with it.
		/// </summary>
		public void DeleteAnimalControl(AnimalControl animalControl)
		{
			connection.Delete(animalControl);
			connection.Query<ControlDetail>("Delete from ControlDetail where animal_control_idApp = ? or (animal_control_id = ? and animal_control_id != 0)", animalControl.idApp, animalControl.id);
		}

		#endregion

		#region ControlDetail

		public void InsertControlDetail(ControlDetail controlDetail)
		{
			connection.Insert(controlDetail);
		}

		/// <summary>
		/// Inserts the wrapped control details as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertControlDetails(List<ControlDetail.RootObject> controlDetails)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in controlDetails)
				{
					connection.Insert(item.control_detail);
				}
			});
		}

		public ControlDetail GetControlDetail(int idValbetra)
		{
			var result = connection.Query<ControlDetail>("Select * from ControlDetail where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		public ControlDetail GetControlDetailApp(int idApp)
		{
			var result = connection.Query<ControlDetail>("select * from ControlDetail where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Returns the details linked by animal_control_idApp only. GetControlDetails below uses
		/// animal_control_id instead.
		/// </summary>
		public List<ControlDetail> GetControlDetailsApp(int animal_control_idApp)
		{
			var result = connection.Query<ControlDetail>("select * from ControlDetail where animal_control_idApp = ?", animal_control_idApp);
			return result;
		}

		public List<ControlDetail> GetControlDetailsAll()
		{
			var result = connection.Query<ControlDetail>("select * from ControlDetail");
			return result;
		}

		/// <summary>
		/// Matches only animal_control_id, so details linked only through animal_control_idApp are
		/// not returned. Use GetControlDetailsApp for that key.
		/// </summary>
		public List<ControlDetail> GetControlDetails(AnimalControl animalControl)
		{
			var result = connection.Query<ControlDetail>("select * from ControlDetail where animal_control_id = ?", animalControl.id).ToList();
			return result;
		}

		public List<ControlDetail> GetControlDetailsAll(int currentUserId)
		{
			var result = connection.Query<ControlDetail>("Select * from ControlDetail where owner_id = ?", currentUserId).ToList();
			return result;
		}

		/// <summary>
		/// Runs the same unfiltered query as the parameterless GetControlDetailsAll and returns
		/// every detail of every owner.
		/// </summary>
		public List<ControlDetail> GetControlDetailsTodos()
		{
			var result = connection.Query<ControlDetail>("Select * from ControlDetail");
			return result;
		}

		public void UpdateControlDetail(ControlDetail controlDetail)
		{
			connection.Update(controlDetail);
		}

		public void DeleteControlDetail(ControlDetail controlDetail)
		{
			connection.Delete(controlDetail);
		}

		#endregion

		#region Breeding

		/// <summary>
		/// Stamps createdAtApp with the current UTC time before inserting, so any value the caller
		/// set is replaced.
		/// </summary>
		public void InsertBreeding (Breeding breeding)
		{
			breeding.createdAtApp = DateTime.UtcNow;
			connection.Insert(breeding);
		}

		public void InsertBreedingLog(BreedingLog breeding)
		{
			connection.Insert(breeding);
		}

		/// <summary>
		/// Deletes the breeding's logs, found by the breeding's idApp, before the breeding itself.
		/// Any exception is caught and dropped. If the failure happens after the logs are gone, the
		/// breeding row stays with no logs and the caller receives no error.
		/// </summary>
		public void DeleteBreeding(Breeding breeding)
		{
			try
			{
				var breedingLogs = getBreedingLogsOfBreeding(breeding.idApp);
				DeleteBreedingLogs(breedingLogs);
				connection.Delete(breeding);
			}
			catch(Exception ex)
			{
				var error = ex.Message;
			}
		}

		/// <summary>
		/// The SQLiteNetExtensions DeleteAll overload that takes a collection removes each listed
		/// object by its primary key. An empty list deletes nothing.
		/// </summary>
		public void DeleteBreedingLogs(List<BreedingLog> breedingLogs)
		{
			connection.DeleteAll(breedingLogs);
		}

		public List<BreedingLog> getBreedingLogsOfBreeding(int idBreedingApp)
		{
			var result = connection.Query<BreedingLog>("select * from BreedingLog where breeding_idApp = ?", idBreedingApp).ToList();
			return result;
		}

		public List<Breeding> getBreedingsApp(int ownerIdApp)
		{
			var result = connection.Query<Breeding>("select * from Breeding where owner_idApp = ?", ownerIdApp).ToList();
			return result;
		}


		public Breeding GetBreedingValbetra(int idValbetra)
		{
			var result = connection.Query<Breeding>("Select * from Breeding where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		public BreedingLog GetBreedingLogValbetra(int idValbetra)
		{
			var result = connection.Query<BreedingLog>("Select * from BreedingLog where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Lists the other breedings of the same animal and owner, matched by the id columns. The
		/// breeding being edited is excluded by its idApp. Breedings with status infertile_service
		/// or abortion are skipped, and only those whose end_of_lactancy is null or false are kept.
		/// The newest calving_at comes first. Any query error yields an empty list.
		/// </summary>
		public List<Breeding> checkBreedingsDuplicates(int breeding_idApp, int animal_idValbetra, int owneridValbetra)
		{
			try
			{
				var result = connection.Query<Breeding>("Select * from Breeding where idApp != ? and animal_id = ? and owner_id = ?  and status != 'infertile_service' and status != 'abortion' and (end_of_lactancy is null or end_of_lactancy = ?) order by calving_at DESC", breeding_idApp, animal_idValbetra, owneridValbetra, false);
				return result;
			}
			catch(Exception ex)
			{
				var error = ex.Message;
				return new List<Breeding>();
			}
		}

		/// <summary>
		/// Returns one animal's logs dated strictly before new_date whose current_state differs
		/// from the string passed as end_of_lactancy, oldest first.
		/// </summary>
		public List<BreedingLog> getBreedingLogs(int owner_id, int id, DateTime new_date, string end_of_lactancy)
		{
			var result = connection.Query<BreedingLog>("Select * from BreedingLog where owner_id = ? and animal_id = ? and dated_at < ? and current_state != ? order by dated_at", owner_id, id, new_date, end_of_lactancy).ToList();
			return result;
		}

		/// <summary>
		/// Uses the same filter as getBreedingLogs but loads only current_state, so every other
		/// BreedingLog field is a default value. A query error yields an empty list.
		/// </summary>
		public List<BreedingLog> getAnimalBreedingLogs(int owner_id, int id, DateTime new_date, string end_of_lactancy)
		{
			try
			{
				var result = connection.Query<BreedingLog>("Select current_state from BreedingLog where owner_id = ? and animal_id = ? and dated_at < ? and current_state != ? order by dated_at", owner_id, id, new_date, end_of_lactancy).ToList();
				return result;
			}
			catch(Exception ex)
			{
				var error = ex.Message;
				return new List<BreedingLog>();
			}

		}

		/// <summary>
		/// Returns breedings in "service" status for an owner, limited through the animal's herd to
		/// herds with active_animals set. The earliest service comes first. Errors yield an empty
		/// list.
		/// </summary>
		public List<Breeding> getBreedingServices(int owner_idValbetra)
		{
			try
			{
				var result = connection.Query<Breeding>("select b.* from Breeding b INNER JOIN Animal a ON a.id = b.animal_id INNER JOIN Herd h ON h.id = a.herd_id where b.owner_id = ? and b.status = ? and h.active_animals = ? order by b.service_at asc", owner_idValbetra, "service", true).ToList();
				return result;
			}
			catch (Exception ex)
			{
				var error = ex.Message;
				return new List<Breeding>();
			}
		}

		/// <summary>
		/// Returns the owner's pregnant breedings, earliest service first. Unlike the service and
		/// lactation lists, this one does not filter on the herd.
		/// </summary>
		public List<Breeding> getBreedingPregnants(int owner_idValbetra)
		{
			var result = connection.Query<Breeding>("Select b.* from Breeding b where owner_id = ? and status = ? order by service_at ASC", owner_idValbetra, "pregnant").ToList();
			return result;
		}

		/// <summary>
		/// Returns breedings in calving or calving_problems status whose end_of_lactancy is not
		/// true, for animals in herds with active_animals set, earliest calving first. In SQL, "!=
		/// ?" evaluates to unknown for NULL, so breedings with a null end_of_lactancy are not
		/// returned here. checkBreedingsDuplicates, by contrast, includes them explicitly.
		/// </summary>
		public List<Breeding> getBreedingLactations(int owner_idValbetra)
		{	
			var result = connection.Query<Breeding>("Select b.* from Breeding b, Animal a, Herd h where b.animal_id = a.id and a.herd_id = h.id and b.owner_id = ? and b.status in (?,?) and b.end_of_lactancy != ? and h.active_animals = ? order by calving_at asc", owner_idValbetra, "calving", "calving_problems", true, true).ToList();
			return result;
		}

		/// <summary>
		/// Uses First, so an unknown idApp throws InvalidOperationException instead of returning
		/// null as the neighbouring lookups do.
		/// </summary>
		public Breeding GetBreedingApp(int breedingIdApp)
		{
			var result = connection.Query<Breeding>("Select * from Breeding where idApp = ?", breedingIdApp).First();
			return result;
		}

		public BreedingLog GetBreedingLogApp(int breedingIdApp)
		{
			var result = connection.Query<BreedingLog>("select * from BreedingLog where idApp = ?", breedingIdApp).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Stamps updatedAtApp with the current UTC time, the value that GetBreedingsUpdated
		/// compares against lastSync. Exceptions are caught and discarded, so a failed update gives
		/// no sign to the caller.
		/// </summary>
		public void updateBreeding(Breeding breeding)
		{
			try
			{
				breeding.updatedAtApp = DateTime.UtcNow;
				connection.Update(breeding);	
			}
			catch (Exception ex)
			{
				var error = ex.Message;
			}
		}

		/// <summary>
		/// Unlike updateBreeding, this sets no timestamp. The caller must set updatedAtApp for the
		/// change to be picked up by GetBreedingLogsUpdated.
		/// </summary>
		public void updateBreedingLog(BreedingLog breeding)
		{
			connection.Update(breeding);
		}

		/// <summary>
		/// Returns the owner's animals, matched by owner_idApp, in herds that have both
		/// active_animals and exist_breeding set. Animals are joined to herds through herd_idApp
		/// and ordered by herd name, then rp_number.
		/// </summary>
		public List<Animal> BreedingsPendingInseminations(int ownerIdApp)
		{
			var result = connection.Query<Animal>("select a.* from Animal a, Herd h where a.herd_idApp = h.idApp and a.owner_idApp = ? and h.active_animals = ? and h.exist_breeding = ? order by h.name, a.rp_number", ownerIdApp, true, true).ToList();
			return result;
		}

		/// <summary>
		/// Paged form of BreedingsPendingInseminations with 100 rows per page, ordered by rp_number
		/// alone. Example: offset 200 returns rows 201 to 300.
		/// </summary>
		public List<Animal> BreedingsPendingInseminationsPagination(int ownerIdApp, int offset)
		{
			var result = connection.Query<Animal>("select a.* from Animal a, Herd h where a.herd_idApp = h.idApp and a.owner_idApp = ? and h.active_animals = ? and h.exist_breeding = ? order by a.rp_number limit 100 offset ?", ownerIdApp, true, true, offset).ToList();
			return result;
		}

		/// <summary>
		/// Makes the same selection with the id keys: the owner is matched by owner_id, and animals
		/// are joined to herds by herd_id = id.
		/// </summary>
		public List<Animal> BreedingsPendingInseminationsValbetra(int ownerIdValbetra)
		{
			var result = connection.Query<Animal>("select a.* from Animal a, Herd h where a.herd_id = h.id and a.owner_id = ? and h.active_animals = ? and h.exist_breeding = ? order by h.name, a.rp_number", ownerIdValbetra, true, true).ToList();
			return result;
		}
		#endregion

		#region Language

		public void InsertLanguage(Language lang)
		{
			connection.Insert(lang);
		}

		/// <summary>
		/// Returns true when the Language table holds at least one row. Only the first row is
		/// fetched. ExistFarmProfiles and ExistCountries follow the same pattern.
		/// </summary>
		public Boolean ExistLanguage()
		{
			var lang = connection.Table<Language>().FirstOrDefault();
			if (lang == null) { return false; }
			return true;
		}

		public List<Language> GetLanguages()
		{
			var result = connection.Table<Language>().ToList();
			return result;
		}

		#endregion

		#region FarmProfile

		public FarmProfile getFarmProfile(int id)
		{
			var result = connection.Query<FarmProfile>("Select * from FarmProfile where id = ?", id).FirstOrDefault();
			return result;
		}

		public void InsertFarmProfile(FarmProfile farm)
		{
			connection.Insert(farm);
		}

		public Boolean ExistFarmProfiles()
		{
			var farm = connection.Table<FarmProfile>().FirstOrDefault();
			if (farm == null) { return false; }
			return true;
		}

		public List<FarmProfile> GetFarmProfiles()
		{
			var result = connection.Table<FarmProfile>().ToList();
			return result;
		}

		#endregion

		#region Country

		public void InsertCountry(Country country)
		{
			connection.Insert(country);
		}

		/// <summary>
		/// Inserts the wrapped countries as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertCountries(List<Country.RootObject> collection)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in collection)
				{
					connection.Insert(item.country);
				}
			});
		}

		public Boolean ExistCountries()
		{
			var country = connection.Table<Country>().FirstOrDefault();
			if (country == null) { return false; }
			return true;
		}

		public Country GetCountry(int idCountry)
		{
			var result = connection.Table<Country>().FirstOrDefault(c => c.id == idCountry);
			return result;
		}

		public List<Country> GetCountries()
		{
			var result = connection.Table<Country>().ToList();
			return result;
		}

		#endregion

		#region Animal

		/// <summary>
		/// Counts the owner's animals whose herd has active_animals set, using a subquery on the
		/// herd's idApp. Only idApp is loaded, and the list is counted in memory.
		/// </summary>
		public int CantAnimalsFarm(int currentUserIdApp)
		{
			var result = connection.Query<Animal>("Select idApp from Animal where herd_idApp in (Select idApp from Herd where owner_idApp = ? and active_animals = ?)", currentUserIdApp, true).Count();
			return result;
		}
		#endregion

		#region Weighing

		/// <summary>
		/// Returns the events of one animal, identified by rp_number within an owner_idApp, newest
		/// date first.
		/// </summary>
		public List<AnimalEvent> GetAnimalEventsAnimal(string rp, int owner_idApp)
		{
			var result = connection.Query<AnimalEvent>("Select * from AnimalEvent where rp_number = ? and owner_idApp = ? order by date DESC", rp, owner_idApp);
			return result;
		}

		public List<Weighing> GetWeighingsAnimal(string rp, int owner_idApp)
		{	
			var result = connection.Query<Weighing>("Select * from Weighing where rp_number = ? and owner_idApp = ? order by dated_at DESC", rp, owner_idApp);
			return result;
		}

		/// <summary>
		/// Returns the latest weight of an animal, matched by animal id and owner id, with the
		/// newest dated_at first. Returns 0 when the animal has no weighing, so a missing record
		/// and a stored weight of 0 give the same result.
		/// </summary>
		public double AnimalLastWeight(int animalId, int currentUserId)
		{
			var result = connection.Query<Weighing>("select idApp, id, owner_id, comments, hour, weight, herd_id, animal_id, charging_method, dated_at, updatedAtApp, createdAtApp, updated_at, icon_animal, rp_number, owner_idApp    FROM Weighing where animal_id = ? and owner_id = ? ORDER BY dated_at desc limit 1", animalId, currentUserId).FirstOrDefault();
			if (result == null) { return 0; }
			return result.weight;
		}

		/// <summary>
		/// Returns the animal's rp_number, or an empty string when no animal has that idApp.
		/// </summary>
		public string GetRpNumber(int idApp)
		{
			var animal = connection.Query<Animal>("Select rp_number from Animal where idApp = ?", idApp).FirstOrDefault();
			var result = string.Empty;
			if (animal != null) { result = animal.rp_number; }
			return result;
		}

		public string GetHerdName(int herdIdApp)
		{
			var herd = connection.Query<Herd>("Select id, idApp, name from Herd where idApp = ?", herdIdApp).FirstOrDefault();
			var result = string.Empty;
			if (herd != null) { result = herd.name; }
			return result;
		}

		/// <summary>
		/// Finds the animal's calving breeding (status calving or calving_problems) with the latest
		/// service_at whose end_of_lactancy is not true. Only calving_at is loaded. Returns null
		/// when there is none. As in getBreedingLactations, a NULL end_of_lactancy fails the !=
		/// test.
		/// </summary>
		public Breeding Lactancy(DateTime new_date, int animal_id)
		{
			var result = connection.Query<Breeding>("SELECT calving_at from Breeding WHERE (status = 'calving' or status = 'calving_problems') and end_of_lactancy != ? and animal_id = ?  order by service_at DESC limit 1", true, animal_id).FirstOrDefault();

			return result;
		}

		/// <summary>
		/// The caller must pass the idApp of a herd that exists, because exist_breeding is read
		/// directly from the first row found.
		/// </summary>
		public Boolean GetHerdExistBreeding(int herdIdApp)
		{
			var herd = connection.Query<Herd>("Select id, idApp, exist_breeding from Herd where idApp = ?", herdIdApp).FirstOrDefault();
			var result = herd.exist_breeding;
			return result;
		}

		/// <summary>
		/// Returns a breeding of the animal whose service_at or calving_at exactly equals the given
		/// value, or null. A match on either date is enough.
		/// </summary>
		public Breeding existBreedingForAnimal(int animal_idValbetra, DateTime service_at, DateTime calving_at)
		{
			var breeding = connection.Query<Breeding>("Select * from Breeding where animal_id = ? and (service_at = ? or calving_at = ?)", animal_idValbetra, service_at, calving_at).FirstOrDefault();
			return breeding;
		}

		/// <summary>
		/// Returns the herd_icon of the herd with that idApp, or an empty string when there is no
		/// such herd.
		/// </summary>
		public string GetHerdIcon(int herdIdApp)
		{
			var herd = connection.Query<Herd>("Select id, idApp, herd_icon from Herd where idApp = ?", herdIdApp).FirstOrDefault();
			var result = string.Empty;
			if (herd != null) { result = herd.herd_icon; }
			return result;
		}

		public string GetHerdIconValbetra(int herdIdValbetra)
		{
			var herd = connection.Query<Herd>("Select id, idApp, herd_class, herd_icon from Herd where id = ?", herdIdValbetra).FirstOrDefault();
			var result = string.Empty;
			if (herd != null) { result = herd.icon; }
			return result;
		}

		/// <summary>
		/// Builds an icon name by joining "animal", the animal's species_type and its herd's
		/// herd_icon. Example: species_type "A" and herd icon "B" give "animalAB"; a missing herd
		/// adds an empty string. The animal itself must exist, because its fields are read directly
		/// from the lookup.
		/// </summary>
		public string GetAnimalIcon(int animal_idApp)
		{
			var animal = connection.Query<Animal>("Select idApp, species_type, herd_idApp from Animal where idApp = ?", animal_idApp).FirstOrDefault();
			var iconHerd = GetHerdIcon(animal.herd_idApp);

			var iconAnimal = "animal" + animal.species_type + iconHerd;

			return iconAnimal;
		}

		public string GetRpNumberValbetra(int idValbetra)
		{
			var animal = connection.Query<Animal>("Select rp_number from Animal where id = ?", idValbetra).FirstOrDefault();
			var result = string.Empty;
			if (animal != null) { result = animal.rp_number; }
			return result;
		}

		public string GetAnimalIconValbetra(int idValbetra)
		{
			var animal = connection.Query<Animal>("Select idApp, id, herd_id, herd_idApp, species_type, basic_icon from Animal where id = ?", idValbetra).FirstOrDefault();

			var result = string.Empty;
			if (animal != null) { result = animal.animal_icon; }

			return result;
		}

		public void InsertAnimal(Animal animal)
		{
			connection.Insert(animal);
		}

		/// <summary>
		/// Inserts the wrapped animals as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertAnimals(List<Animal.RootObject> animals)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in animals)
				{
					connection.Insert(item.animal);
				}
			});
		}

		public void UpdateAnimal(Animal animal)
		{
			connection.Update(animal);
		}

		/// <summary>
		/// Deletes the animal and the rows that depend on it. AnimalDetail is matched on the app
		/// key; events, control details, weighings and heats are matched on animal_id.
		/// </summary>
		public void DeleteAnimal(Animal animal)
		{
			connection.Delete(animal);
			connection.Query<AnimalDetail>("Delete from AnimalDetail where animalIdApp = ?", animal.idApp);
			// The "animal_id != 0" guard means an animal whose id is 0 removes no rows from these
			// four tables. Without it, the delete would also remove the rows of every other animal
			// whose animal_id is 0.
			connection.Query<AnimalEvent>("Delete from AnimalEvent where animal_id = ? and animal_id != 0", animal.id);
			connection.Query<ControlDetail>("Delete from ControlDetail where animal_id = ? and animal_id != 0", animal.id);
			connection.Query<Weighing>("Delete from Weighing where animal_id = ? and animal_id != 0", animal.id);
			connection.Query<Heat>("Delete from Heat where animal_id = ? and animal_id != 0", animal.id);
		}

		public Animal GetAnimal(int idApp)
		{
			var result = connection.Query<Animal>("Select * from Animal where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		public List<Animal> GetAnimalsApp(int owner_idApp)
		{
			var result = connection.Query<Animal>("Select * from Animal where owner_idApp = ?", owner_idApp);
			return result;
		}

		/// <summary>
		/// Returns the owner's animals, matched by owner_idApp, in pages of 50 sorted by rp_number.
		/// </summary>
		public List<Animal> getAnimalsPagination(int owner_idApp, int offset)
		{
			var result = connection.Query<Animal>("Select * from Animal where owner_idApp = ? order by rp_number limit 50 offset ?", owner_idApp, offset);
			return result;
		}

		public Animal GetAnimalValbetra(int idValbetra)
		{
			var result = connection.Query<Animal>("select * from Animal where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Looks up an animal by rp_number within owner_idApp. If several animals share the number,
		/// the first row SQLite returns is used.
		/// </summary>
		public Animal GetAnimalByRpNumber(string rpNumber, int currentUserIdApp)
		{
			var result = connection.Query<Animal>("select * from Animal where owner_idApp = ? and rp_number = ?", currentUserIdApp, rpNumber).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Runs the same lookup as GetAnimalByRpNumber but returns only idApp, with 0 meaning no
		/// match.
		/// </summary>
		public int GetAnimal_idAppByRpNumber(string rpNumber, int currentUserIdApp)
		{
			var result = connection.Query<Animal>("select * from Animal where owner_idApp = ? and rp_number = ?", currentUserIdApp, rpNumber).FirstOrDefault();

			var idApp = 0;
			if (result != null){idApp = result.idApp;}

			return idApp;
		}

		/// <summary>
		/// Returns the idApp of the control detail whose id is given, or 0 when there is none.
		/// </summary>
		public int GetControlDetail_ByIdValbetra(int valbetraId)
		{
			var result = connection.Query<ControlDetail>("Select * from ControlDetail where id = ?", valbetraId).FirstOrDefault();

			var idApp = 0;
			if (result != null) { idApp = result.idApp; }

			return idApp;
		}

		public List<Animal> GetAnimalsByHerd(int herdIdApp)
		{
			var result = connection.Query<Animal>("Select * from Animal where herd_idApp = ?", herdIdApp);
			return result;
		}

		/// <summary>
		/// Takes the owner's most recent control by date, matched on owner_id. It then sums
		/// total_value over this animal's details in that control, matched by the id keys. Returns
		/// 0 when the owner has no control, and also when the animal has no detail in the latest
		/// one. Example: two details of 12 and 8 give 20.
		/// </summary>
		public double AnimalLastProduction(Animal animal)
		{
			var animal_controls = connection.Table<AnimalControl>().Where(ac => ac.owner_id == animal.owner_id).OrderByDescending(ac => ac.date);
			var last_animal_control = animal_controls.FirstOrDefault();

			double result = 0;

			if(last_animal_control != null)
			{
				var lastDetails = connection.Table<ControlDetail>().Where(cd => cd.owner_id == animal.owner_id && cd.animal_control_id == last_animal_control.id && cd.animal_id == animal.id);
				result = lastDetails.Sum(cd => cd.total_value);
			}
			else
			{
				result = 0;
			}
						

			return result;
		}

		#endregion

		#region AnimalDetail

		public void InsertAnimalDetail(AnimalDetail animalDetail)
		{
			connection.Insert(animalDetail);
		}

		public void UpdateAnimalDetail(AnimalDetail animalDetail)
		{
			connection.Update(animalDetail);
		}

		/// <summary>
		/// Returns the AnimalDetail linked to an animal through animalIdApp.
		/// GetAnimalDetailValbetra instead matches the detail's own id column.
		/// </summary>
		public AnimalDetail GetAnimalDetail(int animalIdApp)
		{
			var result = connection.Query<AnimalDetail>("Select * from AnimalDetail where animalIdApp = ?", animalIdApp).FirstOrDefault();
			return result;
		}

		public AnimalDetail GetAnimalDetailValbetra(int animalIdValbetra)
		{
			var result = connection.Query<AnimalDetail>("Select * from AnimalDetail where id = ?", animalIdValbetra).FirstOrDefault();
			return result;
		}

		#endregion

		#region HerdDetail

		public void InsertHerdDetail(HerdDetail herdDetail)
		{
			connection.Insert(herdDetail);
		}

		public void UpdateHerdDetail(HerdDetail herdDetail)
		{
			connection.Update(herdDetail);
		}

		/// <summary>
		/// Returns the HerdDetail linked to a herd through herdIdApp. GetHerdDetailValbetra instead
		/// matches the detail's own id column.
		/// </summary>
		public HerdDetail GetHerdDetail(int herdIdApp)
		{
			var result = connection.Query<HerdDetail>("Select * from HerdDetail where herdIdApp = ?", herdIdApp).FirstOrDefault();
			return result;
		}

		public HerdDetail GetHerdDetailValbetra(int herdIdValbetra)
		{
			var result = connection.Query<HerdDetail>("Select * from HerdDetail where id = ?", herdIdValbetra).FirstOrDefault();
			return result;
		}

		#endregion

		#region User

		public void InsertUser(User user)
		{
			connection.Insert(user);
		}

		public void UpdateUser(User user)
		{
			connection.Update(user);
		}

		public User GetUser(int idValbetra)
		{
			var result = connection.Table<User>().FirstOrDefault(u => u.id == idValbetra);
			return result;
		}

		public string dateFormat(int user_idApp)
		{
			var config = connection.Query<User>("Select idApp, language from User where idApp = ?", user_idApp).FirstOrDefault();
			var result = string.Empty;
			if (config != null) { result = config.dateFormat; }
			return result;
		}

		public User GetUserApp(int idApp)
		{
			var result = connection.Table<User>().FirstOrDefault(u => u.idApp == idApp);
			return result;
		}

		/// <summary>
		/// Returns the first user flagged remember_me, or null when no user is flagged.
		/// </summary>
		public User RememberUser()
		{
			var result = connection.Table<User>().FirstOrDefault(u => u.remember_me);
			if (result != null)
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Moves the remember_me flag to currentUser. The previously flagged user, if any, is
		/// cleared and written first; then currentUser is flagged and written. If currentUser was
		/// the flagged row, it is briefly cleared and then set again. At most one stored user stays
		/// flagged, provided that was true beforehand.
		/// </summary>
		public void UpdateRemember(User currentUser)
		{
			var result = connection.Table<User>().FirstOrDefault(u => u.remember_me);
			if (result != null)
			{
				result.remember_me = false;
				UpdateUser(result);
			}
			currentUser.remember_me = true;
			UpdateUser(currentUser);
		}

		/// <summary>
		/// Clears the flag on the first flagged user found. It does nothing when no user is
		/// flagged.
		/// </summary>
		public void ClearRemember()
		{
			var result = connection.Table<User>().FirstOrDefault(u => u.remember_me);
			if (result == null) { return; }
			result.remember_me = false;
			UpdateUser(result);
		}

		/// <summary>
		/// Finds a user by exact match on email_address. Returns null when there is none.
		/// </summary>
		public User FindUserByName(string userName)
		{
			var result = connection.Table<User>().Where(u => u.email_address == userName).FirstOrDefault();
			if (result == null) { return null; }
			return result;
		}
		#endregion

		#region ApiLog

		public void InsertApiLog(ApiLog apiLog)
		{
			connection.Insert(apiLog);
		}

		/// <summary>
		/// Refreshes DateAt with the current UTC time on each update, so the newest-first ordering
		/// in LastApiLog reflects the most recent write.
		/// </summary>
		public void UpdateApiLog(ApiLog apiLog)
		{
			apiLog.DateAt = DateTime.UtcNow;
			connection.Update(apiLog);
		}

		/// <summary>
		/// Returns the newest ApiLog, by DateAt, that matches all five values. The arguments are
		/// passed in placeholder order (ProcessName, Result, ProcessType, user_id, object_id), not
		/// in parameter order.
		/// </summary>
		public ApiLog LastApiLog(string processType, string processName, bool processResult, int userId, string object_id)
		{
			var result = connection.Query<ApiLog>("Select * from ApiLog where ProcessName = ? and Result = ? and ProcessType = ? and user_id = ? and object_id = ? order by DateAt desc", processName, processResult, processType, userId, object_id).FirstOrDefault();
			return result;
		}
		#endregion

		#region Translation

		public void InsertTranslation(Translation translation)
		{
			connection.Insert(translation);
		}

		/// <summary>
		/// Writes text into the column named by language for the row with the given hash_code. A
		/// column name cannot be bound as a "?" parameter, so it is pasted into the SQL text and
		/// IsValidColumnName checks it first. Example: "en_US" passes, while a name containing a
		/// hyphen or a space makes the method return without writing.
		/// </summary>
		public void updateTranslationLanguage(string language, string text, string hash_code)
		{
			if (!IsValidColumnName(language)) { return; }
			string query = "Update Translation set "+ language + " = ? where hash_code = ?";
			connection.Query<Translation>(query, text, hash_code);
		}

		/// <summary>
		/// Inserts the wrapped translations as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertTranslations(List<Translation.RootObject> collection)
		{
			connection.RunInTransaction(() => {
				foreach (var item in collection)
				{
					connection.Insert(item.translation);
				}
			});
		}

		public Translation GetTranslation(string hash_code)
		{
			var result = connection.Table<Translation>().Where(t => t.hash_code == hash_code).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Reads only the language column of the user with that id. The user must exist, because
		/// the value is read directly from the first row.
		/// </summary>
		public string getLanguageCurrent(int currentUserId)
		{
			var result = connection.Query<User>("Select language from User where id = ?", currentUserId).FirstOrDefault().language;
			return result;
		}

		/// <summary>
		/// Same as getLanguageCurrent, but the user is matched by idApp.
		/// </summary>
		public string getLanguageCurrentApp(int currentUserIdApp)
		{
			var result = connection.Query<User>("Select language from User where idApp = ?", currentUserIdApp).FirstOrDefault().language;
			return result;
		}

		/// <summary>
		/// Returns the text in the column named by language for the given hashCode. The column is
		/// selected under the alias result, so sqlite-net fills Translation.result.
		/// </summary>
		public string GetTranslationText(string language, string hashCode)
		{
			try
			{
				// A null or empty language falls back to the en_US column.
				if (language == null || language == string.Empty)
				{
					language = "en_US";
				}
				// A name that fails the check, a missing row, or any SQLite error (for example, a
				// column that does not exist) all produce an empty string.
				if (!IsValidColumnName(language)) { return string.Empty; }
				var translation = connection.Query<Translation>("Select " + language + " as result from Translation where hash_code = ?", hashCode).FirstOrDefault();
				var result = string.Empty;
				if (translation != null)
				{
					result = translation.result;
				}
				return result;
			}
			catch (Exception ex)
			{
				var error = ex.Message;
				return string.Empty;
			}
		}

		/// <summary>
		/// Accepts only non-empty strings made of ASCII letters, digits and underscores. It is the
		/// only check on values that the two translation methods concatenate into SQL as column
		/// names.
		/// </summary>
		private static bool IsValidColumnName(string name)
		{
			if (string.IsNullOrEmpty(name)) { return false; }
			return name.All(ch => (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || ch == '_');
		}
		#endregion

		#region Herd

		public Herd GetHerd(int idValbetra)
		{
			var result = connection.Query<Herd>("Select * from Herd where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Loads a control by id with an explicit column list, so fields outside it keep their
		/// defaults. getAnimalControlValbetra runs the identical query.
		/// </summary>
		public AnimalControl getAnimalControl(int idValbetra)
		{
			var result = connection.Query<AnimalControl>("Select idApp, id, owner_idApp, owner_id, updatedAtApp, in_charge, unit, name, date, comments, automatic_imports, herd_correction from AnimalControl where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		public AnimalControl getAnimalControlApp(int idApp)
		{
			var result = connection.Query<AnimalControl>("Select idApp, id, owner_idApp, owner_id, updatedAtApp, in_charge, unit, name, date, comments, automatic_imports, herd_correction from AnimalControl where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		public AnimalControl getAnimalControlValbetra(int idValbetra)
		{
			var result = connection.Query<AnimalControl>("Select idApp, id, owner_idApp, owner_id, updatedAtApp, in_charge, unit, name, date, comments, automatic_imports, herd_correction from AnimalControl where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		public void InsertHerd(Herd herd)
		{
			connection.Insert(herd);
		}

		/// <summary>
		/// Inserts the wrapped herds as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertHerds(List<Herd.RootObject> herds)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in herds)
				{
					connection.Insert(item.herd);
				}
			});
		}

		/// <summary>
		/// Deletes the herd, then its animals by herd_idApp, then its control details and weighings
		/// by herd_id.
		/// </summary>
		public void deleteHerd(Herd herd)
		{
			connection.Delete(herd);

			connection.Query<Animal>("Delete from Animal where herd_idApp = ?", herd.idApp);
			// The "herd_id != 0" guard stops a herd whose id is 0 from deleting every control
			// detail and weighing whose herd_id is also 0.
			connection.Query<ControlDetail>("Delete from ControlDetail where herd_id = ? and herd_id != 0", herd.id);
			connection.Query<Weighing>("Delete from Weighing where herd_id = ? and herd_id != 0", herd.id);
		}

		public void UpdateHerd(Herd herd)
		{
			connection.Update(herd);
		}

		public List<Herd> GetHerds(int currentUserId)
		{
			var result = connection.Query<Herd>("select * from Herd where owner_id = ?", currentUserId);
			return result;
		}

		public List<Herd> GetHerdsApp(int owner_idApp)
		{
			var result = connection.Query<Herd>("Select * from Herd where owner_idApp = ?", owner_idApp);
			return result;
		}

		public List<AnimalControl> GetAnimalControlsApp(int owner_idApp)
		{
			var result = connection.Query<AnimalControl>("Select idApp, id, owner_idApp, owner_id, updatedAtApp, in_charge, unit, name, date, comments, automatic_imports, herd_correction from AnimalControl where owner_idApp = ?", owner_idApp);
			return result;
		}

		/// <summary>
		/// Loads a herd by idApp with an explicit column list; Herd properties outside that list
		/// keep their defaults. getHerdValbetra runs the same query keyed on id.
		/// </summary>
		public Herd getHerdApp(int idapp)
		{
			var result = connection.Query<Herd>("Select idApp, id, owner_idApp, owner_id, herd_icon, exist_animal_control, weight_warning_days, weight_management, farm_id, exist_breeding, active_animals, weight_warning_rate, name,move_after,description, move_before, weight_move_after, herd_class, dairy_herd, weight_move_before, production_warning, basicCantAnimals, weaning_alert from Herd where idApp = ?", idapp).FirstOrDefault();
			return result;
		}

		public Herd getHerdValbetra(int idValbetra)
		{
			var result = connection.Query<Herd>("Select idApp, id, owner_idApp, owner_id, herd_icon, exist_animal_control, weight_warning_days, weight_management, farm_id, exist_breeding, active_animals, weight_warning_rate, name,move_after,description, move_before, weight_move_after, herd_class, dairy_herd, weight_move_before, production_warning, basicCantAnimals, weaning_alert from Herd where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		#endregion

		#region Species

		/// <summary>
		/// Inserts the wrapped species as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertManySpecies(List<Species.RootObject> collection)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in collection)
				{
					connection.Insert(item.species);
				}
			});
		}

		public Species GetSpeciesApp(int idApp)
		{
			var result = connection.Query<Species>("Select * from Species where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Returns the owner's species, matched by owner_id, sorted by code.
		/// </summary>
		public List<Species> GetAllSpecies(int userId)
		{
			var result = connection.Query<Species>("Select * from Species where owner_id = ? order by code", userId).ToList();
			return result;
		}

		#endregion

		#region Weight

		public void InsertWeight(Weighing weight)
		{
			connection.Insert(weight);
		}

		/// <summary>
		/// Inserts the wrapped weighings as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertWeighings(List<Weighing.RootObject> weighings)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in weighings)
				{
					connection.Insert(item.weighing);
				}
			});
		}

		public void UpdateWeight(Weighing weight)
		{
			connection.Update(weight);
		}

		public void DeleteWeight(Weighing weight)
		{
			connection.Delete(weight);
		}

		public List<Weighing> getWeightAll()
		{
			var result = connection.Query<Weighing>("Select * from Weighing");
			return result;
		}

		public Weighing GetWeightApp(int idApp)
		{
			var result = connection.Query<Weighing>("Select idApp, id, owner_id, owner_idApp, comments, hour, weight, herd_id, animal_id, charging_method, dated_at, updatedAtApp, createdAtApp, updated_at, icon_animal, rp_number from Weighing where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		public Weighing GetWeightValbetra(int idValbetra)
		{
			var result = connection.Query<Weighing>("Select idApp, id, owner_id, owner_idApp, comments, hour, weight, herd_id, animal_id, charging_method, dated_at, updatedAtApp, createdAtApp, updated_at, icon_animal, rp_number from Weighing where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		public List<Weighing> GetWeightsApp(int currentUserIdApp)
		{
			var result = connection.Query<Weighing>("Select idApp, id, owner_id, owner_idApp, comments, hour, weight, herd_id, animal_id, charging_method, dated_at, updatedAtApp, createdAtApp, updated_at, icon_animal, rp_number from Weighing where owner_idApp = ?", currentUserIdApp);
			return result;
		}

		public List<Weighing> GetWeighingLastForAnimal(int currentUserIdApp)
		{
			// Returns one row per rp_number for the owner. When max() is the only aggregate,
			// SQLite fills the other plain columns of each group from the row holding
			// max(dated_at). Each returned weighing is therefore that animal's latest, and the
			// list is ordered newest first. Example: weighings of one animal on two different days
			// return only the later one.
			var result = connection.Query<Weighing>("select idApp, id, owner_id, owner_idApp, comments, hour, weight, herd_id, animal_id, charging_method, max(dated_at) as dated_at, updatedAtApp, createdAtApp, updated_at, icon_animal, rp_number FROM Weighing where owner_idApp = ? group by rp_number ORDER BY dated_at desc", currentUserIdApp).ToList() ;
			return result;
		}
		#endregion

		#region Heat

		public void InsertHeat(Heat heat)
		{
			connection.Insert(heat);
		}

		/// <summary>
		/// Inserts the wrapped heats as one transactional batch, in the same way as
		/// insertPrecipitations.
		/// </summary>
		public void insertHeats(List<Heat.RootObject> heats)
		{
			connection.RunInTransaction(() =>
			{
				foreach (var item in heats)
				{
					connection.Insert(item.heat);
				}
			});
		}

		public void UpdateHeat(Heat heat)
		{
			connection.Update(heat);
		}

		public void DeleteHeat(Heat heat)
		{
			connection.Delete(heat);
		}

		public Heat GetHeatValbetra(int idValbetra)
		{
			var result =  connection.Query<Heat>("Select idApp, id, owner_id, owner_idApp, comments, detected_method, animal_id, detected_at, updatedAtApp, createdAtApp, animal_icon, rp_number from Heat where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		public List<Heat> GetHeatsAnimal(string rp, int owner_idApp)
		{
			var result = connection.Query<Heat>("Select * from Heat where rp_number = ? and owner_idApp = ? order by detected_at DESC", rp, owner_idApp);
			return result;
		}

		public List<Heat> GetHeatsLastApp(int userIdApp)
		{	
			// Uses the same max-per-group pattern as GetWeighingLastForAnimal to return each
			// animal's latest heat by detected_at, newest first.
			var result = connection.Query<Heat>("Select idApp, id, owner_id, owner_idApp, comments, detected_method, animal_id, max(detected_at) as detected_at, updatedAtApp, createdAtApp, animal_icon, rp_number from Heat where owner_idApp = ? group by rp_number order by detected_at DESC", userIdApp);
			return result;
		}

		public List<Heat> GetHeatsApp(int userIdApp)
		{
			var result = connection.Query<Heat>("Select idApp, id, owner_id, owner_idApp, comments, detected_method, animal_id, detected_at, updatedAtApp, createdAtApp, animal_icon, rp_number from Heat where owner_idApp = ? order by detected_at DESC", userIdApp);
			return result;
		}

		public Heat GetHeatApp(int idApp)
		{
			var result = connection.Query<Heat>("Select idApp, id, owner_id, owner_idApp, comments, detected_method, animal_id, detected_at, updatedAtApp, createdAtApp, animal_icon, rp_number from Heat where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		public AnimalEvent GetCurrentAnimalEvent(string rp_number, int owner_idApp)
		{
			// Returns the animal's event that is in progress now; both bounds are compared with
			// the current UTC instant. If several events overlap, the one that started last wins.
			var result = connection.Query<AnimalEvent>("Select * from AnimalEvent WHERE rp_number = ? and owner_idApp = ? and date <= ? and end_date >= ? order by date DESC limit 1", rp_number, owner_idApp, DateTime.UtcNow, DateTime.UtcNow).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Returns the latest weight by rp_number and owner_idApp. Returns 0.0 when there is none
		/// or when the query throws.
		/// </summary>
		public double GetLastWeight(string rp_number, int owner_idApp)
		{	
			var result = 0.0;

			try
			{
				var weighing = connection.Query<Weighing>("Select weight from Weighing WHERE rp_number = ? and owner_idApp = ? order by dated_at DESC limit 1", rp_number, owner_idApp).FirstOrDefault();

				if (weighing != null){ result = weighing.weight; }
			}
			catch (Exception ex)
			{
				var error = ex.Message;
			}

			return result;
		}

		/// <summary>
		/// Returns the latest heat by detected_at, or null when the animal has none.
		/// </summary>
		public Heat GetLastHeat(string rp_number, int owner_idApp)
		{
			var result = connection.Query<Heat>("Select * from Heat WHERE rp_number = ? and owner_idApp = ? order by detected_at desc limit 1", rp_number, owner_idApp).FirstOrDefault();
			return result;
		}

		#endregion

		#region AnimalEvent

		public List<AnimalEvent> GetAnimalEventsApp(int userIdApp)
		{
			// Loads the owner's events with an explicit column list, so fields not named in it
			// keep their defaults.
			var result = connection.Query<AnimalEvent>("Select idApp, id, days, owner_id, owner_idApp, comments, treatment, event_type, animal_id, event_name, in_charge, end_date, date, updatedAtApp, updated_at, rp_number from AnimalEvent where owner_idApp = ?", userIdApp);
			return result;
		}
		#endregion

		#region Note

		public void InsertNote(Note note)
		{
			connection.Insert(note);
		}

		public void UpdateNote(Note note)
		{
			connection.Update(note);
		}

		public void DeleteNote(Note note)
		{
			connection.Delete(note);
		}

		public Note GetNoteApp(int idApp)
		{
			var result = connection.Query<Note>("Select * from Note where idApp = ?", idApp).FirstOrDefault();
			return result;
		}

		public Note GetNoteValbetra(int idValbetra)
		{
			var result = connection.Query<Note>("Select * from Note where id = ?", idValbetra).FirstOrDefault();
			return result;
		}

		/// <summary>
		/// Returns one note per farm value for the owner. Because GROUP BY has no aggregate, SQLite
		/// chooses which note of each farm is returned. Farm and farm name the same column, since
		/// SQLite column names are case-insensitive.
		/// </summary>
		public List<Note> GetNotesGroupByFarm(int ownerIdApp)
		{
			var result = connection.Query<Note>("Select * from Note where owner_idApp = ? group by Farm", ownerIdApp);
			return result;
		}

		/// <summary>
		/// Returns all notes of one farm, oldest createdAtApp first.
		/// </summary>
		public List<Note> GetMessages(int farm)
		{
			var result = connection.Query<Note>("Select * from Note where farm = ? order by createdAtApp", farm);
			return result;
		}

		#endregion


		#region Herd

		/// <summary>
		/// Sync read of herds changed at or after lastSync, matched by owner_id, with the same
		/// explicit column list as getHerdApp plus updatedAtApp. GetHerdsUpdated below matches on
		/// owner_idApp.
		/// </summary>
		public List<Herd> GetHerdsUpdatedValbetra(int currentUserIdValbetra, DateTime lastSync)
		{
			var result = connection.Query<Herd>("Select idApp, id, owner_idApp, owner_id, updatedAtApp, herd_icon, exist_animal_control, weight_warning_days, weight_management, farm_id, exist_breeding, active_animals, weight_warning_rate, name, move_after, description, move_before, weight_move_after, herd_class, dairy_herd, weight_move_before, production_warning, basicCantAnimals, weaning_alert from Herd where owner_id = ? and updatedAtApp >= ?", currentUserIdValbetra, lastSync);
			return result;
		}

		public List<Herd> GetHerdsUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<Herd>("Select idApp, id, owner_idApp, owner_id, updatedAtApp, herd_icon, exist_animal_control, weight_warning_days, weight_management, farm_id, exist_breeding, active_animals, weight_warning_rate, name, move_after, description, move_before, weight_move_after, herd_class, dairy_herd, weight_move_before, production_warning, basicCantAnimals, weaning_alert from Herd where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		#endregion

		#region Animal

		/// <summary>
		/// LINQ form of the sync read, filtered on owner_id; sqlite-net turns the Where into SQL.
		/// </summary>
		public List<Animal> GetAnimalsUpdated(int currentUserId, DateTime lastSync)
		{
			var result = connection.Table<Animal>().Where(a => a.owner_id == currentUserId && a.updatedAtApp >= lastSync).ToList();
			return result;
		}

		/// <summary>
		/// Returns the changed animals of one herd, matched by the herd's idApp and the owner's
		/// owner_idApp.
		/// </summary>
		public List<Animal> GetAnimalsUpdatedByHerd(int currentUserIdApp, DateTime lastSync, Herd herd)
		{
			var result = connection.Query<Animal>("Select * from Animal where owner_idApp = ? and updatedAtApp >= ? and herd_idApp = ?", currentUserIdApp, lastSync, herd.idApp);
			return result;
		}

		#endregion

		#region ControlDetail

		/// <summary>
		/// Returns the changed details of one control, matched by the control's idApp.
		/// </summary>
		public List<ControlDetail> GetControlDetailsUpdatedByAnimalControl(int currentUserIdApp, DateTime lastSync, AnimalControl animalControl)
		{
			var result = connection.Query<ControlDetail>("Select * from ControlDetail where owner_idApp = ? and updatedAtApp >= ? and animal_control_idApp = ?", currentUserIdApp, lastSync, animalControl.idApp);
			return result;
		}

		#endregion


		#region Animal

		/// <summary>
		/// Returns the owner's animal with this rp_number only if it changed at or after lastSync,
		/// and null otherwise. GetAnimalsUpdatedByRpNumber does the same with owner_idApp.
		/// </summary>
		public Animal GetAnimalsUpdatedByRpNumberValbetra(int currentUserId, DateTime lastSync, string rp_number)
		{
			var result = connection.Query<Animal>("Select * from Animal where owner_id = ? and updatedAtApp >= ? and rp_number = ?", currentUserId, lastSync, rp_number).FirstOrDefault();
			return result;
		}

		public Animal GetAnimalsUpdatedByRpNumber(int currentUserIdApp, DateTime lastSync, string rp_number)
		{
			var result = connection.Query<Animal>("Select * from Animal where owner_idApp = ? and updatedAtApp >= ? and rp_number = ?", currentUserIdApp, lastSync, rp_number).FirstOrDefault();
			return result;
		}
		#endregion

		#region Heat

		public List<Heat> GetHeatsUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<Heat>("Select idApp, id, owner_id, owner_idApp, comments, detected_method, animal_id, detected_at, updatedAtApp, createdAtApp, animal_icon, rp_number from Heat where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		#endregion

		#region AnimalEvent

		public List<AnimalEvent> GetAnimalEventsUpdatedValbetra(int currentUserIdValbetra, DateTime lastSync)
		{
			var result = connection.Query<AnimalEvent>("Select idApp, id, days, owner_id, owner_idApp, comments, treatment, event_type, animal_id, event_name, in_charge, end_date, date, updatedAtApp, updated_at, rp_number from AnimalEvent where owner_id = ? and updatedAtApp >= ?", currentUserIdValbetra, lastSync);
			return result;
		}

		public List<AnimalEvent> GetAnimalEventsUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<AnimalEvent>("Select idApp, id, days, owner_id, owner_idApp, comments, treatment, event_type, animal_id, event_name, in_charge, end_date, date, updatedAtApp, updated_at, rp_number from AnimalEvent where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		#endregion

		#region AnimalControl

		public List<AnimalControl> GetAnimalControlsUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<AnimalControl>("Select idApp, id, owner_idApp, owner_id, updatedAtApp, in_charge, unit, name, date, comments, automatic_imports, herd_correction from AnimalControl where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		public List<AnimalControl> GetAnimalControlsUpdatedValbetra(int currentUserIdValbetra, DateTime lastSync)
		{
			var result = connection.Query<AnimalControl>("Select idApp, id, owner_idApp, owner_id, updatedAtApp, in_charge, unit, name, date, comments, automatic_imports, herd_correction from AnimalControl where owner_id = ? and updatedAtApp >= ?", currentUserIdValbetra, lastSync);
			return result;
		}

		#endregion

		#region ControlDetails

		public List<ControlDetail> GetControlDetailsUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<ControlDetail>("Select * from ControlDetail where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		public List<ControlDetail> GetControlDetailsUpdatedValbetra(int currentUserIdValbetra, DateTime lastSync)
		{
			var result = connection.Query<ControlDetail>("Select * from ControlDetail where owner_id = ? and updatedAtApp >= ?", currentUserIdValbetra, lastSync);
			return result;
		}

		public ControlDetail GetControlDetailUpdated(int currentUserIdApp, DateTime lastSync, int idApp)
		{
			// Returns the detail with this idApp only if it belongs to the owner and changed at or
			// after lastSync. SQLite accepts "==" as equality, so the filter behaves as it would
			// with "=".
			var result = connection.Query<ControlDetail>("select idApp, id, owner_id, owner_idApp, animal_control_idApp, animal_control_id, protein, weight, fat , value_3, value_2, value_1 , total_value, herd_id, charging_method, scc, animal_id, updatedAtApp, updated_at, animal_control_id, basic_rp_number, basic_animal_icon from ControlDetail where  owner_idApp == ? and updatedAtApp >= ? and idApp == ?", currentUserIdApp, lastSync, idApp).FirstOrDefault();
			return result;
		}

		public ControlDetail GetControlDetailUpdatedValbetra(int currentUserIdValbetra, DateTime lastSync, int idApp)
		{
			var result = connection.Query<ControlDetail>("select idApp, id, owner_id, owner_idApp, animal_control_idApp, animal_control_id, protein, weight, fat , value_3, value_2, value_1 , total_value, herd_id, charging_method, scc, animal_id, updatedAtApp, updated_at, animal_control_id, basic_rp_number, basic_animal_icon from ControlDetail where  owner_id == ? and updatedAtApp >= ? and idApp == ?", currentUserIdValbetra, lastSync, idApp).FirstOrDefault();
			return result;
		}

		#endregion

		#region Precipitations

		public List<Precipitation> GetPrecipitationsUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<Precipitation>("Select idApp, id, owner_id, owner_idApp, value, precipitations_type, measurement_unit, comments, dated_at, createdAtApp, updatedAtApp, updated_at from Precipitation where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		#endregion

		#region Weighing

		public List<Weighing> GetWeighingUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<Weighing>("Select idApp, id, owner_id, owner_idApp, comments, hour, weight, herd_id, animal_id, charging_method, dated_at, updatedAtApp, createdAtApp, updated_at, icon_animal, rp_number from Weighing where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		public List<Weighing> GetWeighingUpdatedValbetra(int currentUserIdValbetra, DateTime lastSync)
		{
			var result = connection.Query<Weighing>("Select idApp, id, owner_id, owner_idApp, comments, hour, weight, herd_id, animal_id, charging_method, dated_at, updatedAtApp, createdAtApp, updated_at, icon_animal, rp_number from Weighing where owner_id = ? and updatedAtApp >= ?", currentUserIdValbetra, lastSync);
			return result;
		}
		#endregion

		#region Genetic_resources

		public List<GeneticResource> GetGeneticResourcesUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<GeneticResource>("Select * from GeneticResource where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		public List<GeneticResource> GetGeneticResourcesUpdatedValbetra(int currentUserIdValbetra, DateTime lastSync)
		{
			var result = connection.Query<GeneticResource>("Select * from GeneticResource where owner_id = ? and updatedAtApp >= ?", currentUserIdValbetra, lastSync);
			return result;
		}
		#endregion

		#region Breedings

		/// <summary>
		/// Uses a strict "&gt;" where the other sync reads use "&gt;=", so a breeding whose
		/// updatedAtApp exactly equals lastSync is not returned.
		/// </summary>
		public List<Breeding> GetBreedingsUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<Breeding>("Select * from Breeding where owner_idApp = ? and updatedAtApp > ?", currentUserIdApp, lastSync);
			return result;
		}

		public List<BreedingLog> GetBreedingLogsUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<BreedingLog>("Select * from BreedingLog where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}



		#endregion

		#region Grants

		/// <summary>
		/// Returns the grants owned by the user, matched by owner_id, that changed at or after
		/// lastSync.
		/// </summary>
		public List<UserGrant> GetUserGrantsUpdated(int currentUserId, DateTime lastSync)
		{
			var result = connection.Query<UserGrant>("Select * from UserGrant where owner_id = ? and updatedAtApp >= ?", currentUserId, lastSync).ToList();
			return result;
		}
		#endregion

		#region Notes

		public List<Note> GetNotesUpdated(int currentUserIdApp, DateTime lastSync)
		{
			var result = connection.Query<Note>("Select * from Note where owner_idApp = ? and updatedAtApp >= ?", currentUserIdApp, lastSync);
			return result;
		}

		#endregion

		#region Update collections

		/// <summary>
		/// Assigns the list to the user's ListHerds relationship and calls the SQLiteNetExtensions
		/// UpdateWithChildren, which writes the user row and the links to the listed herds. The
		/// other update*WithUser methods below do the same for their own list property.
		/// </summary>
		public void updateHerdsWithUser(List<Herd> herds, User currentUser)
		{
			currentUser.ListHerds = herds;
			connection.UpdateWithChildren(currentUser);
		}

		public void updateGeneticsWithUser(List<GeneticResource> genetics, User currentUser)
		{
			currentUser.ListGeneticResources = genetics;
			connection.UpdateWithChildren(currentUser);
		}

		public void updatePrecipitationsWithUser(List<Precipitation> precipitations, User currentUser)
		{
			currentUser.ListPrecipitations = precipitations;
			connection.UpdateWithChildren(currentUser);
		}

		public void updateHeatsWithUser(List<Heat> heats, User currentUser)
		{
			currentUser.ListHeats = heats;
			connection.UpdateWithChildren(currentUser);
		}

		public void updateAnimalEventsWithUser(List<AnimalEvent> animal_events, User currentUser)
		{
			currentUser.ListAnimalEvents = animal_events;
			connection.UpdateWithChildren(currentUser);
		}

		public void updateFarmsWithUser(List<Farm> farms, User currentUser)
		{
			currentUser.ListFarms = farms;
			connection.UpdateWithChildren(currentUser);
		}

		public void updateWeighingsWithUser(List<Weighing> weighings, User currentUser)
		{
			currentUser.ListWeighing = weighings;
			connection.UpdateWithChildren(currentUser);
		}

		public void updateBreedingsWithUser(List<Breeding> breedings, User currentUser)
		{
			currentUser.ListBreedings = breedings;
			connection.UpdateWithChildren(currentUser);
		}

		public void updateBreedingLogsWithUser(List<BreedingLog> breedings, User currentUser)
		{
			currentUser.ListBreedingLogs = breedings;
			connection.UpdateWithChildren(currentUser);
		}

		public void updateAnimalControlsWithUser(List<AnimalControl> animalControls, User currentUser)
		{
			currentUser.ListAnimalControls = animalControls;
			connection.UpdateWithChildren(currentUser);
		}

		/// <summary>
		/// Same relationship write with the herd as parent: its ListAnimals is set and stored
		/// through UpdateWithChildren.
		/// </summary>
		public void updateAnimalsWithHerd(List<Animal> animals, Herd currentHerd)
		{
			currentHerd.ListAnimals = animals;
			connection.UpdateWithChildren(currentHerd);
		}

		/// <summary>
		/// Same relationship write with the control as parent, storing the links to the listed
		/// control details.
		/// </summary>
		public void updateControlDetailsWithAnimalControl(List<ControlDetail> controlDetails, AnimalControl currentAnimalControl)
		{
			currentAnimalControl.ListControlDetails = controlDetails;
			connection.UpdateWithChildren(currentAnimalControl);
		}

		public void updateNotesWithUser(List<Note> notes, User currentUser)
		{
			currentUser.ListNotes = notes;
			connection.UpdateWithChildren(currentUser);
		}

		#endregion

		#region IDisposable implementation

		public void Dispose()
		{
		}
		#endregion
	}
}
