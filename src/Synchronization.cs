using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SyreLin
{
    /// <summary>
    /// Realiza la sincronizacion de la informacion de la aplicacion con el servidor 
    /// </summary>
    public class Synchronization
    {
        /// <summary>
        /// Reassigned at the start of nearly every method and read again after that method's
        /// awaits. One instance must run one sync method at a time; otherwise a second call can
        /// change the owner partway through the first.
        /// </summary>
        private User currentUserSynchronization; // Dueño de la informacion sincronizada
        /// <summary>
        /// Read once, when the instance is created; later changes to Global.globalCurrentUser are
        /// not seen. It can be null if no user was global yet, and only Farmsynchronization
        /// replaces a null here.
        /// </summary>
        private User globalUser = Global.globalCurrentUser;// Usuario que inicio sesion

        /// <summary>
        /// Returns the property of t.translation whose name equals the user's language, ignoring
        /// case, e.g. language "es" matches a property named "Es". Returns null when there is no
        /// such property, so callers must check before reading a value.
        /// </summary>
        public PropertyInfo propertyInfo(Translation.RootObject t, User currentUser) //obtengo la propiedad en el idioma correspondiente
        {
            return t.translation.GetType().GetRuntimeProperties().FirstOrDefault(p => string.Equals(p.Name, currentUser.language, StringComparison.OrdinalIgnoreCase));
        }


        /// <summary>
        /// Realiza la sincronizacion de la informacion del usuario a traves de la obtencion de sus rodeos
        /// que modificó. 
        /// 
        /// Acciones de la sincronizacion: 
        /// 
        /// - Se conecta con el Servidor de Valbetra para enviar la información local
        /// - Recibe en retorno la información que haya modificado en la plataforma web
        /// - Verifica si la informacion recibida existe localmente, si no es asi la guarda. Si existe
        /// solo la actualiza.
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="herdBasicUser"></param>
        /// <returns></returns>
        public async Task<List<Herd.RootObject>> herdsSynchronization(User currentUser, string user_grant_email, int user_grant_id, Herd herdBasicUser)
        {
            // Flow shared by the list syncs: pick the owner, read the last sync date, send local
            // changes made since then, and store what the server returns. The returned list is
            // always empty; the real result is what lands in the local tables. Every exception is
            // swallowed and also yields an empty list.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {
                    // A non-zero user_grant_id syncs data owned by that granted user, found
                    // through GetUser. Zero syncs the logged user's own data, found by local id.
                    // The owner's idApp then keys every API log in the method.
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "Herd", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    // No earlier successful log means this owner never synced, so the fallback
                    // start date sends everything changed since then.
                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }
                    
                    // The start date goes to the server as 14 digits, year to second; e.g. the
                    // fallback becomes "20000101000000".
                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");

                    var herds = new List<Herd>();

                    if (user_grant_id != 0)
                    {
                        herds = data.GetHerdsUpdatedValbetra(user_grant_id, dateLastApilog);
                    }
                    else
                    {
                        herds = data.GetHerdsUpdated(currentUser.idApp, dateLastApilog); // Obtengo los rodeos que el usuario modifico luego de la ultima sincronización                    
                    }


                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    // The server receives the local changes and the start date, and answers with
                    // what the app should store. An answer can arrive even when nothing local
                    // changed.
                    var allhrdsResult = await connectionSync.synchronizationHerds(currentUser, herds, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    // An empty answer leaves the log untouched, so the next run asks again from
                    // the same date.
                    if (allhrdsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null)
                        {
                            // The log is written before any item is stored. If storing throws, the
                            // catch returns but the log stays written. SaveApiLog stamps a new log
                            // two seconds ahead of now.
                            SaveApiLog("sync", "Herd", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            // The existing log is written back with the DateAt it already had.
                            UpdateApilog(lastApilog);
                        }

                        foreach (var item_herd in allhrdsResult)//Comienzo a guardar la información localmente
                        {
                            // The idApp sent by the server says where the row lives locally: 0
                            // means not stored yet, -1 means known only by server id, and any
                            // other value is the local id.
                            if (item_herd.herd.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                // A new row takes the server's updated_at as its local change time
                                // and is attached to the owner, which is the granted user when
                                // user_grant_id is set.
                                item_herd.herd.updatedAtApp = item_herd.herd.updated_at;
                                item_herd.herd.owner_idApp = currentUserSynchronization.idApp;
                                item_herd.herd.User = currentUserSynchronization;

                                data.InsertHerd(item_herd.herd);
                            }
                            else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                Herd currentHerdUpdate;

                                if (item_herd.herd.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    currentHerdUpdate = data.GetHerd(item_herd.herd.id);
                                else
                                    currentHerdUpdate = data.getHerdApp(item_herd.herd.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                // A row the server points to that no longer exists locally is
                                // skipped without notice.
                                if (currentHerdUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateHerd = new Herd(); // Instancio un objeto de tipo Herd para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    // updateHerd now refers to the received object itself, so the
                                    // fields set below also change item_herd.herd.
                                    updateHerd = item_herd.herd;
                                    // Keeps the local key, so the update hits the existing row
                                    // even when the server sent -1.
                                    updateHerd.idApp = currentHerdUpdate.idApp;
                                    updateHerd.owner_idApp = currentUserSynchronization.idApp;
                                    updateHerd.updatedAtApp = item_herd.herd.updated_at;
                                    data.UpdateHerd(updateHerd);
                                }
                            }
                        }
                        //actualizo los objetos actuales con información del usuario para que se muestre correctamente en la valbetraPage
                        //una vez sincronizado los datos GetXXX(idUserApp) devuelve el valor null
                        updateObjectsWithUser(currentUserSynchronization);
                    }
                    //El método devuelve siempre distinto de null
                    return new List<Herd.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<Herd.RootObject>();
            }
        }

        /// <summary>
        /// Menejo la logica para sincronizar un objeto "Rodeo" especificamente
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="currentHerd"></param>
        /// <returns></returns>
        public async Task<HerdDetail.RootObject> herdDetailSynchronization(User currentUser, string user_grant_email, int user_grant_id, Herd currentHerd)
        {
            // Syncs one herd's detail. The request is made as globalUser, the user read at
            // construction; the owner used for storage is still chosen by user_grant_id.
            try
            {
                using (DataAccess data = new DataAccess())
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    var connectionSync = new ConnectionValbetraAsync();

                    var resultHerdDetailSync = await connectionSync.synchronizationHerdDetail(globalUser, currentHerd, user_grant_email, currentUserSynchronization.idApp);

                    // A null answer and an answer without a herd both leave local data untouched
                    // and return an empty RootObject.
                    if (resultHerdDetailSync != null) // si no llega información entonces no hay nada que sincronizar
                    {
                        if (resultHerdDetailSync.herd != null)
                        {
                            // actualizo el log de la API Rest
                            ApiLog lastDateApiLog = data.LastApiLog("sync", "HerdDetail", true, currentUserSynchronization.idApp, resultHerdDetailSync.herd.HerdIdApp.ToString());

                            // The detail log is keyed by the HerdIdApp the server sent. That value
                            // is read before the insert branch replaces it with currentHerd.idApp.
                            if (lastDateApiLog == null)
                            {
                                SaveApiLog("sync", "HerdDetail", true, string.Empty, 0, currentUserSynchronization.idApp, resultHerdDetailSync.herd.HerdIdApp.ToString());
                            }
                            else
                            {
                                // Here the date is moved to now before the write, while SaveApiLog
                                // stamps a new log two seconds ahead.
                                lastDateApiLog.DateAt = DateTime.UtcNow;
                                UpdateApilog(lastDateApiLog);
                            }

                            //guardo de forma local lo que encontré del servidor valbetra

                            var resultHerdDetail = data.GetHerdDetail(resultHerdDetailSync.herd.HerdIdApp);

                            // Looked up by the HerdIdApp in the answer. A missing row is inserted
                            // under the local id of the herd passed in.
                            if (resultHerdDetail == null) // Si no se encuentra almacenada localmente la información, se guardara completamente
                            {
                                resultHerdDetailSync.herd.CreatedAtApp = DateTime.UtcNow;
                                resultHerdDetailSync.herd.UpdatedAtApp = DateTime.UtcNow;
                                resultHerdDetailSync.herd.Owner_idApp = currentUserSynchronization.idApp;
                                // Links the detail to the herd passed in, overriding the local id
                                // the server echoed.
                                resultHerdDetailSync.herd.HerdIdApp = currentHerd.idApp;

                                data.InsertHerdDetail(resultHerdDetailSync.herd);
                            }
                            else
                            {
                                var updateHerd = new HerdDetail();
                                updateHerd = resultHerdDetailSync.herd;
                                // Only IdApp, the update stamp and the owner are local values;
                                // every other field comes from the server.
                                updateHerd.IdApp = resultHerdDetail.IdApp;
                                updateHerd.UpdatedAtApp = DateTime.UtcNow;
                                updateHerd.Owner_idApp = currentUserSynchronization.idApp;

                                data.UpdateHerdDetail(updateHerd);
                            }
                            // The only path that returns the server's answer; every other path
                            // returns an empty RootObject.
                            return resultHerdDetailSync;
                        }
                    }

                    return new HerdDetail.RootObject();
                }
            }

            catch (Exception ess)
            {
               var msj = ess.Message;
                return new HerdDetail.RootObject();
            }

        }

        /// <summary>
        /// Sincroniza todos los animales que el usuario modifico, este metodo no realiza relacion entre el animal y un rodeo;
        /// el metodo que realiza esta tarea es "animalsSynchronizationByHerd"
        /// 
        /// Creado: 12/10/2017  22:00
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <returns></returns>
        public async Task<List<Animal.RootObject>> animalsSynchronization(User currentUser, string user_grant_email, int user_grant_id)
        {
            // Any exception, including one while storing a single animal, ends the method with an
            // empty list; animals after that point are not stored.
            try // Atrapo la posible excepcion que se pueda llegar a producir
            {
                using (var data = new DataAccess())
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }
                    
                    var connectionSync = new ConnectionValbetraAsync(); //instancio un objeto de tipo ConnectionValbetra, que es donde esta el metodo que sincroniza los compramos.
                    //Obtengo la ultima sincronización realizada
                    var lastApiLog = data.LastApiLog("sync", "Animal", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApiLog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApiLog.DateAt;
                    }
                    
                    var timesapi = dateLastApilog.ToString("yyyyMMddHHmmss");


                    List<Animal> animals;

                    if (user_grant_id != 0)
                    {
                        animals = data.GetAnimalsUpdated(user_grant_id, dateLastApilog); // Obtengo los animales que el usuario sincronizo luego de la ultima vez que se sinronizo
                    }
                    else
                    {
                        animals = data.GetAnimalsUpdated(currentUser.id, dateLastApilog); // Obtengo los animales que el usuario sincronizo luego de la ultima vez que se sinronizo
                    }
                    
                    //Completo el id del servidor del Herd en los animales que todavia no lo tienen
                    foreach (var itemAnimal in animals)
                    {
                        // Animals created offline have herd_id 0, so the server id is filled in
                        // from their local herd. If that herd has no server id yet either, 0 is
                        // sent.
                        if (itemAnimal.herd_id == 0)
                        {
                            Herd currentHerd2 = data.getHerdApp(itemAnimal.herd_idApp);
                            if (currentHerd2 != null)
                                itemAnimal.herd_id = currentHerd2.id;
                        }
                    }

                    // null means no herd scope on this call; animalsSynchronizationByHerd passes
                    // its herd here.
                    var allAnimalsResult = await connectionSync.synchronizationAnimals(currentUser, animals, user_grant_email, currentUserSynchronization.idApp, timesapi,null);


                    if (allAnimalsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        lastApiLog = data.LastApiLog("sync", "Animal", true, currentUserSynchronization.idApp, string.Empty);

                        // The log is read again after the await instead of reusing the first read,
                        // so a log saved during the await is updated rather than saved twice.
                        if (lastApiLog == null)
                        {
                            SaveApiLog("sync", "Animal", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            UpdateApilog(lastApiLog);
                        }

                        foreach (var animal in allAnimalsResult)//Voy item animal de los que traigo
                        {

                            //------------------------------------------------------------------------------------

                            //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                            //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                            //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                            //                                         cuando son muchos.
                            // 
                            //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                            var lastAPILogDetailAnimal = data.LastApiLog("sync", "AnimalShow", true, currentUserSynchronization.idApp, animal.animal.rp_number);

                            // The per-animal log is keyed by rp_number, not by a local id. It is
                            // written for every received animal, even one whose local store is
                            // skipped below.
                            if (lastAPILogDetailAnimal == null)
                            {
                                SaveApiLog("sync", "AnimalShow", true, string.Empty, 0, currentUserSynchronization.idApp, animal.animal.rp_number);
                            }
                            else
                            {
                                lastAPILogDetailAnimal.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo

                                UpdateApilog(lastAPILogDetailAnimal);
                            }

                            //------------------------------------------------------------------------------------
                            
                            if (animal.animal.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                animal.animal.updatedAtApp = animal.animal.updated_at;
                                animal.animal.owner_idApp = currentUserSynchronization.idApp;
                                // Maps the server herd id to a local herd. When no local herd has
                                // that id, the herd_idApp that came with the animal is kept.
                                animal.animal.herd_idApp = data.getHerdValbetra(animal.animal.herd_id)?.idApp ?? animal.animal.herd_idApp;
                                data.InsertAnimal(animal.animal);
                            }
                            else //Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {

                                Animal animalToUpdate;

                                if (animal.animal.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    animalToUpdate = data.GetAnimalValbetra(animal.animal.id);
                                else
                                    animalToUpdate = data.GetAnimal(animal.animal.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (animalToUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateAnimal = new Animal(); // Instancio un objeto de tipo Animal para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    // As in the herd sync, updateAnimal is the received object
                                    // itself.
                                    updateAnimal = animal.animal;
                                    updateAnimal.idApp = animalToUpdate.idApp;
                                    updateAnimal.owner_idApp = currentUserSynchronization.idApp;
                                    // Same herd mapping as the insert branch, so a herd change
                                    // made on the server moves the animal locally.
                                    updateAnimal.herd_idApp = data.getHerdValbetra(updateAnimal.herd_id)?.idApp ?? updateAnimal.herd_idApp;
                                    updateAnimal.updatedAtApp = animal.animal.updated_at;
                                    data.UpdateAnimal(updateAnimal);
                                }
                            }
                        }
                    }

                    //El método devuelve siempre distinto de null
                    return new List<Animal.RootObject>();
                }
            }
            catch (Exception)
            {
                return new List<Animal.RootObject>();
            }
        }

        /// <summary>
        /// Realiza la sincronizacion de los "Heat"
        /// 
        /// Creado: 14/10/2017 11:27 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="heatBasicUser"></param>
        /// <returns></returns>

        public async Task<List<Heat.RootObject>> heatsSynchronization(User currentUser, string user_grant_email, int user_grant_id, Heat heatBasicUser)
        {
            // Same flow as the herd sync. Heats refer to animals by rp_number, and the animal's
            // server id is filled in before sending.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }


                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "Heat", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");

                    var heat = new List<Heat>();

                    // Both branches filter by a local idApp: the granted owner's or the logged
                    // user's.
                    if (user_grant_id != 0)
                    {
                        heat = data.GetHeatsUpdated(currentUserSynchronization.idApp, dateLastApilog);
                    }
                    else
                    {
                        heat = data.GetHeatsUpdated(currentUser.idApp, dateLastApilog); // Obtengo los celos que el usuario modifico luego de la ultima sincronización 
                    }


                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    //Completo el id del servidor del animal (por su rp_number) en los que todavia no lo tienen
                    foreach (var itemHeat in heat)
                    {
                        // A heat recorded offline may lack animal_id, so the animal is looked up
                        // by rp_number among the owner's animals. Without a match, 0 is sent.
                        if (itemHeat.animal_id == 0)
                        {
                            Animal currentAnimal2 = data.GetAnimalByRpNumber(itemHeat.rp_number, currentUserSynchronization.idApp);
                            if (currentAnimal2 != null)
                                itemHeat.animal_id = currentAnimal2.id;
                        }
                    }

                    var allHeatResult = await connectionSync.synchronizationHeats(currentUser, heat, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    if (allHeatResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null)
                        {
                            SaveApiLog("sync", "Heat", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            UpdateApilog(lastApilog);
                        }



                        foreach (var item_heat in allHeatResult)//Comienzo a guardar la información localmente
                        {

                            //------------------------------------------------------------------------------------

                            //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                            //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                            //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                            //                                         cuando son muchos.
                            // 
                            //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                            var lastAPILogdeteailHeat = data.LastApiLog("sync", "HeatShow", true, currentUserSynchronization.idApp, String.Format("{0}", item_heat.heat.idApp));

                            // The per-item log is keyed by the idApp the server sent. Every new
                            // heat (idApp 0) therefore shares the key "0", and every heat sent as
                            // -1 shares "-1".
                            if (lastAPILogdeteailHeat == null)
                            {
                                SaveApiLog("sync", "HeatShow", true, string.Empty, 0, currentUserSynchronization.idApp, String.Format("{0}", item_heat.heat.idApp));
                            }
                            else
                            {
                                lastAPILogdeteailHeat.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo
                                UpdateApilog(lastAPILogdeteailHeat);
                            }
                            if (item_heat.heat.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                item_heat.heat.updatedAtApp = item_heat.heat.updated_at;
                                item_heat.heat.owner_idApp = currentUserSynchronization.idApp;
                                item_heat.heat.User = currentUserSynchronization;
                                data.InsertHeat(item_heat.heat);
                            }
                            else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                Heat currentHeatUpdate;

                                if (item_heat.heat.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    currentHeatUpdate = data.GetHeatValbetra(item_heat.heat.id);
                                else
                                    currentHeatUpdate = data.GetHeatApp(item_heat.heat.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (currentHeatUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateHeat = new Heat(); // Instancio un objeto de tipo Heat para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    // updateHeat is the received object, so the fields set below
                                    // change item_heat.heat too.
                                    updateHeat = item_heat.heat;
                                    updateHeat.idApp = currentHeatUpdate.idApp;
                                    updateHeat.owner_idApp = currentUserSynchronization.idApp;
                                    updateHeat.updatedAtApp = item_heat.heat.updated_at;

                                    data.UpdateHeat(updateHeat);
                                }
                            }
                        }
                        updateObjectsWithUser(currentUserSynchronization);
                    }
                    //El método devuelve siempre distinto de null
                    return new List<Heat.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<Heat.RootObject>();
            }
        }

        /// <summary>
        /// Realiza la sincronizacion de los "AnimalControl"
        /// 
        /// Creado: 15/10/2017 10:24 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="animalControlBasicUser"></param>
        /// <returns></returns>
        public async Task<List<AnimalControl.RootObject>> animalControlSynchronization(User currentUser, string user_grant_email, int user_grant_id, AnimalControl animalControlBasicUser)
        {
            // Same flow as the herd sync, without per-item detail logs.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "AnimalControl", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");
                    var animalControls = new List<AnimalControl>();

                    // With a grant, the query takes user_grant_id directly instead of the owner's
                    // idApp.
                    if (user_grant_id != 0)
                    {
                        animalControls = data.GetAnimalControlsUpdatedValbetra(user_grant_id, dateLastApilog); // Obtengo los AnimalControls que el usuario modifico luego de la ultima sincronización 
                    }
                    else
                    {
                        animalControls = data.GetAnimalControlsUpdated(currentUser.idApp, dateLastApilog); // Obtengo los AnimalControls que el usuario modifico luego de la ultima sincronización 
                    }


                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    var allAnimalControlResult = await connectionSync.synchronizationAnimalControls(currentUser, animalControls, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    if (allAnimalControlResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null)
                        {
                            SaveApiLog("sync", "AnimalControl", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            UpdateApilog(lastApilog);
                        }

                        foreach (var item_animalControl in allAnimalControlResult)//Comienzo a guardar la información localmente
                        {
                            if (item_animalControl.animal_control.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                item_animalControl.animal_control.updatedAtApp = item_animalControl.animal_control.updated_at;
                                item_animalControl.animal_control.owner_idApp = currentUserSynchronization.idApp;
                                item_animalControl.animal_control.User = currentUserSynchronization;
                                data.InsertAnimalControl(item_animalControl.animal_control);
                            }
                            else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                AnimalControl currentAnimalControl;

                                if (item_animalControl.animal_control.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    currentAnimalControl = data.getAnimalControl(item_animalControl.animal_control.id);
                                else
                                    currentAnimalControl = data.getAnimalControlApp(item_animalControl.animal_control.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (currentAnimalControl != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateAnimalControl = new AnimalControl(); // Instancio un objeto de tipo AnimalControl para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    updateAnimalControl = item_animalControl.animal_control;
                                    updateAnimalControl.idApp = currentAnimalControl.idApp;
                                    updateAnimalControl.owner_idApp = currentUserSynchronization.idApp;
                                    updateAnimalControl.updatedAtApp = item_animalControl.animal_control.updated_at;
                                    data.UpdateAnimalControl(updateAnimalControl);
                                }
                            }
                        }
                        updateObjectsWithUser(currentUserSynchronization);
                    }


                    //El método devuelve siempre distinto de null
                    return new List<AnimalControl.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<AnimalControl.RootObject>();
            }
        }

        /// <summary>
        /// Sincroniza todos los ControlDetail que el usuario modifico, este metodo no realiza relacion entre el ControlDetail y un AnimalControl;
        /// el metodo que realiza esta tarea es "controlDetailsSynchronizationByAnimalControl"
        /// 
        /// Creado: 15/10/2017  12:15hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <returns></returns>
        public async Task<List<ControlDetail.RootObject>> controlDetailSynchronization(User currentUser, string user_grant_email, int user_grant_id)
        {
            // Unlike most of its siblings, this method returns null when the server answer is
            // null. Callers must handle null as well as an empty list.
            try // Atrapo la posible excepcion que se pueda llegar a producir
            {
                using (var data = new DataAccess())
                {

                    // One-off wipe of every local control detail. Both the check and the marker
                    // use user id 1 whatever the current user is, so the wipe happens once per
                    // local database, as long as that marker exists.
                    if (data.LastApiLog("sync", "DeleteControlDetail", true, 1, string.Empty) == null)
                    {
                        // Runs before the changed rows are read, so anything not yet sent is
                        // removed and cannot be uploaded by this call.
                        data.deleteAllControlDetails();
                        // The marker is stored even when there was nothing to delete.
                        SaveApiLog("sync", "DeleteControlDetail", true, string.Empty, 0, 1, string.Empty);
                    }

                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    var connectionSync = new ConnectionValbetraAsync(); //instancio un objeto de tipo ConnectionValbetra, que es donde esta el metodo que sincroniza los compramos.                    

                    //Obtengo la ultima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "ControlDetail", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");

                    List<ControlDetail> controlDetails;


                    if (user_grant_id != 0)
                    {
                        controlDetails = data.GetControlDetailsUpdatedValbetra(user_grant_id, dateLastApilog); // Obtengo los animales que el usuario sincronizo luego de la ultima vez que se sinronizo
                    }
                    else
                    {
                        controlDetails = data.GetControlDetailsUpdated(currentUser.idApp, dateLastApilog); // Obtengo los animales que el usuario sincronizo luego de la ultima vez que se sinronizo
                    }
                    //Completo el id del servidor del AnimalControl en los detalles que todavia no lo tienen
                    foreach (var itemControlDetail in controlDetails)
                    {
                        // Details created offline get the server id of their parent control. A
                        // parent without a server id leaves 0.
                        if (itemControlDetail.animal_control_id == 0)
                        {
                            AnimalControl currentAnimalControl2 = data.getAnimalControlApp(itemControlDetail.animal_control_idApp);
                            if (currentAnimalControl2 != null)
                                itemControlDetail.animal_control_id = currentAnimalControl2.id;
                        }
                    }


                    var allControlDetailsResult = await connectionSync.synchronizationControlDetails(currentUser, controlDetails, user_grant_email, currentUserSynchronization.idApp, times_api, null);

                    // Passed through to the caller as null, not as an empty list.
                    if (allControlDetailsResult == null) // Si recibo null significa que no sincronizó nada con el servidor de Valbetra, entonces salgo del método.
                        return null;


                    if (allControlDetailsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {

                        if (lastApilog == null)//guardo de forma tradicional el APILog ya que es la primera vez que se ejecuta la sincronización.
                        {
                            SaveApiLog("sync", "ControlDetail", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            // The date is moved to now before the write.
                            lastApilog.DateAt = DateTime.UtcNow;
                            UpdateApilog(lastApilog);
                        }

                        foreach (var item_controlDetail in allControlDetailsResult)//Voy item animal de los que traigo
                        {

                            //------------------------------------------------------------------------------------

                            //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                            //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                            //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                            //                                         cuando son muchos.
                            // 
                            //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                            var lastAPILogDetailControlDetail = data.LastApiLog("sync", "ControlDetailShow", true, currentUserSynchronization.idApp, item_controlDetail.control_detail.idApp.ToString());

                            // Keyed by the detail's idApp as sent by the server, so all new
                            // details share "0". The same "ControlDetailShow" key serves as the
                            // start date in controlDetailSynchronizationNew, so any of these
                            // writes moves it.
                            if (lastAPILogDetailControlDetail == null)
                            {
                                SaveApiLog("sync", "ControlDetailShow", true, string.Empty, 0, currentUserSynchronization.idApp, item_controlDetail.control_detail.idApp.ToString());
                            }
                            else
                            {
                                lastAPILogDetailControlDetail.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo

                                UpdateApilog(lastAPILogDetailControlDetail);
                            }

                            //------------------------------------------------------------------------------------
                            if (item_controlDetail.control_detail.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                // No owner or parent is set on this insert; the by-control variant
                                // sets both.
                                item_controlDetail.control_detail.updatedAtApp = item_controlDetail.control_detail.updated_at;
                                data.InsertControlDetail(item_controlDetail.control_detail);
                            }
                            else //Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {

                                ControlDetail controlDetailToUpdate;

                                if (item_controlDetail.control_detail.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    controlDetailToUpdate = data.GetControlDetail(item_controlDetail.control_detail.id);
                                else
                                    controlDetailToUpdate = data.GetControlDetailApp(item_controlDetail.control_detail.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (controlDetailToUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateControlDetail = new ControlDetail(); // Instancio un objeto de tipo ControlDetail para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    updateControlDetail = item_controlDetail.control_detail;
                                    updateControlDetail.idApp = controlDetailToUpdate.idApp;// me aseguro de que el idApp de la base de datos local se guarde para hacer el update correspondiente
                                    updateControlDetail.updatedAtApp = item_controlDetail.control_detail.updated_at;
                                    data.UpdateControlDetail(updateControlDetail);
                                }
                            }
                        }
                    }

                    //El método devuelve siempre distinto de null
                    return new List<ControlDetail.RootObject>();
                }
            }
            catch (Exception ess)
            {
               var msjError = ess.Message;
                return new List<ControlDetail.RootObject>();
            }
        }

        /// <summary>
        /// Realiza la sincronizacion de los "Precipitation"
        /// 
        /// Creado: 15/10/2017 10:24 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="precipitationBasicUser"></param>
        /// <returns></returns>
        public async Task<List<Precipitation.RootObject>> precipitationsSynchronization(User currentUser, string user_grant_email, int user_grant_id, Precipitation precipitationBasicUser)
        {
            // Same flow as the herd sync, with a per-item log for every received precipitation.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {

                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }
                        
                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "Precipitation", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");
                    var precipitation = new List<Precipitation>();

                    // Both branches filter by a local idApp.
                    if (user_grant_id != 0)
                    {
                        precipitation = data.GetPrecipitationsUpdated(currentUserSynchronization.idApp, dateLastApilog); // Obtengo las Precipitations que el usuario modifico luego de la ultima sincronización 
                    }
                    else
                    {
                        precipitation = data.GetPrecipitationsUpdated(currentUser.idApp, dateLastApilog); // Obtengo las Precipitations que el usuario modifico luego de la ultima sincronización 
                    }

                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    var allPrecipitationsResult = await connectionSync.synchronizationPrecipitations(currentUser, precipitation, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    if (allPrecipitationsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null)
                        {
                            SaveApiLog("sync", "Precipitation", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            UpdateApilog(lastApilog);
                        }

                        foreach (var item_precipitation in allPrecipitationsResult)//Comienzo a guardar la información localmente
                        {

                            //------------------------------------------------------------------------------------

                            //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                            //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                            //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                            //                                         cuando son muchos.
                            // 
                            //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                            var lastAPILogdeteailPrecipitation = data.LastApiLog("sync", "PrecipitationShow", true, currentUserSynchronization.idApp, String.Format("{0}", item_precipitation.precipitation.idApp));

                            // Keyed by the idApp as sent, so every new precipitation shares "0"
                            // and every -1 row shares "-1".
                            if (lastAPILogdeteailPrecipitation == null)
                            {
                                SaveApiLog("sync", "PrecipitationShow", true, string.Empty, 0, currentUserSynchronization.idApp, String.Format("{0}", item_precipitation.precipitation.idApp));
                            }
                            else
                            {
                                lastAPILogdeteailPrecipitation.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo
                                UpdateApilog(lastAPILogdeteailPrecipitation);
                            }
                            if (item_precipitation.precipitation.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                item_precipitation.precipitation.updatedAtApp = item_precipitation.precipitation.updated_at;
                                item_precipitation.precipitation.owner_idApp = currentUserSynchronization.idApp;
                                item_precipitation.precipitation.User = currentUserSynchronization;
                                data.InsertPrecipitation(item_precipitation.precipitation);
                            }
                            else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                Precipitation currentPrecipitationUpdate;

                                if (item_precipitation.precipitation.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    currentPrecipitationUpdate = data.GetPrecipitationValbetra(item_precipitation.precipitation.id);
                                else
                                    currentPrecipitationUpdate = data.GetPrecipitationApp(item_precipitation.precipitation.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (currentPrecipitationUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updatePrecipitation = new Precipitation(); // Instancio un objeto de tipo Precipitation para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    // updatePrecipitation is the received object, so the fields
                                    // set below change it in place.
                                    updatePrecipitation = item_precipitation.precipitation;
                                    updatePrecipitation.idApp = currentPrecipitationUpdate.idApp;
                                    updatePrecipitation.owner_idApp = currentUserSynchronization.idApp;
                                    updatePrecipitation.updatedAtApp = item_precipitation.precipitation.updated_at;

                                    data.UpdatePrecipitation(updatePrecipitation);
                                }
                            }
                        }
                        updateObjectsWithUser(currentUserSynchronization);
                    }
                    //El método devuelve siempre distinto de null
                    return new List<Precipitation.RootObject>();
                }
            }
            catch (Exception ess)
            {
               var msjError = ess.Message;
                return new List<Precipitation.RootObject>();
            }
        }

        /// <summary>
        /// Realiza la sincronizacion de los "Weighing"
        /// 
        /// Creado: 15/10/2017 10:24 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="weighingBasicUser"></param>
        /// <returns></returns>
        public async Task<List<Weighing.RootObject>> weighingSynchronization(User currentUser, string user_grant_email, int user_grant_id, Weighing weighingBasicUser)
        {
            // Same flow as the herd sync. Weighings refer to animals by rp_number, and the
            // animal's server id is filled in before sending.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {

                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "Weighing", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");
                    var weighing = new List<Weighing>();

                    if (user_grant_id != 0)
                    {
                        weighing = data.GetWeighingUpdatedValbetra(user_grant_id, dateLastApilog); // Obtengo las Weighings que el usuario modifico luego de la ultima sincronización 
                    }
                    else
                    {
                        weighing = data.GetWeighingUpdated(currentUser.idApp, dateLastApilog); // Obtengo las Weighings que el usuario modifico luego de la ultima sincronización 
                    }
                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    //Completo el id del servidor del animal (por su rp_number) en los que todavia no lo tienen
                    foreach (var itemWeighing in weighing)
                    {
                        // A weighing recorded offline may lack animal_id, so the animal is looked
                        // up by rp_number among the owner's animals. Without a match, 0 is sent.
                        if (itemWeighing.animal_id == 0)
                        {
                            Animal currentAnimal2 = data.GetAnimalByRpNumber(itemWeighing.rp_number, currentUserSynchronization.idApp);
                            if (currentAnimal2 != null)
                                itemWeighing.animal_id = currentAnimal2.id;
                        }
                    }

                    var allWeighingsResult = await connectionSync.synchronizationWeighing(currentUser, weighing, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    if (allWeighingsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null)
                        {
                            SaveApiLog("sync", "Weighing", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            UpdateApilog(lastApilog);
                        }

                        foreach (var item_weighing in allWeighingsResult)//Comienzo a guardar la información localmente
                        {

                            //------------------------------------------------------------------------------------

                            //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                            //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                            //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                            //                                         cuando son muchos.
                            // 
                            //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                            var lastAPILogdeteailWeighing= data.LastApiLog("sync", "WeighingShow", true, currentUserSynchronization.idApp, String.Format("{0}", item_weighing.weighing.idApp));

                            // Keyed by the idApp as sent; all new weighings share the key "0".
                            if (lastAPILogdeteailWeighing == null)
                            {
                                SaveApiLog("sync", "WeighingShow", true, string.Empty, 0, currentUserSynchronization.idApp, String.Format("{0}", item_weighing.weighing.idApp));
                            }
                            else
                            {
                                lastAPILogdeteailWeighing.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo
                                UpdateApilog(lastAPILogdeteailWeighing);
                            }
                            if (item_weighing.weighing.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                item_weighing.weighing.updatedAtApp = item_weighing.weighing.updated_at;
                                item_weighing.weighing.owner_idApp = currentUserSynchronization.idApp;
                                item_weighing.weighing.User = currentUserSynchronization;
                                data.InsertWeight(item_weighing.weighing);
                            }
                            else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                Weighing currentWeighingUpdate;

                                if (item_weighing.weighing.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    currentWeighingUpdate = data.GetWeightValbetra(item_weighing.weighing.id);
                                else
                                    currentWeighingUpdate = data.GetWeightApp(item_weighing.weighing.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (currentWeighingUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateWeighing = new Weighing(); // Instancio un objeto de tipo Weighing para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    updateWeighing = item_weighing.weighing;
                                    updateWeighing.idApp = currentWeighingUpdate.idApp;
                                    updateWeighing.owner_idApp = currentUserSynchronization.idApp;
                                    updateWeighing.updatedAtApp = item_weighing.weighing.updated_at;

                                    data.UpdateWeight(updateWeighing);
                                }
                            }
                        }
                        updateObjectsWithUser(currentUserSynchronization);
                    }

                    //El método devuelve siempre distinto de null
                    return new List<Weighing.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<Weighing.RootObject>();
            }
        }

        /// <summary>
        /// Realiza la sincronizacion de los "GeneticResource"
        /// 
        /// Creado: 15/10/2017 10:24 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="geneticBasicUser"></param>
        /// <returns></returns>
        public async Task<List<GeneticResource.RootObject>> geneticResourceSynchronization(User currentUser, string user_grant_email, int user_grant_id, GeneticResource geneticBasicUser)
        {
            // Same flow as the herd sync, with a per-item log for every received genetic resource.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {

                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "GeneticResource", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");
                    var geneticResource = new List<GeneticResource>();

                    if (user_grant_id != 0)
                    {
                        geneticResource = data.GetGeneticResourcesUpdatedValbetra(user_grant_id, dateLastApilog); // Obtengo las GeneticResources que el usuario modifico luego de la ultima sincronización 
                    }
                    else
                    {
                        geneticResource = data.GetGeneticResourcesUpdated(currentUser.idApp, dateLastApilog); // Obtengo las GeneticResources que el usuario modifico luego de la ultima sincronización 
                    }
                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    var allGeneticResourcesResult = await connectionSync.synchronizationGeneticResources(currentUser, geneticResource, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    if (allGeneticResourcesResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null)
                        {
                            SaveApiLog("sync", "GeneticResource", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            UpdateApilog(lastApilog);
                        }

                        foreach (var item_genetic_resource in allGeneticResourcesResult)//Comienzo a guardar la información localmente
                        {

                            //------------------------------------------------------------------------------------

                            //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                            //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                            //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                            //                                         cuando son muchos.
                            // 
                            //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                            var lastAPILogdeteailWeighing = data.LastApiLog("sync", "GeneticResourceShow", true, currentUserSynchronization.idApp, String.Format("{0}", item_genetic_resource.genetic_resource.idApp));

                            // Keyed by the idApp as sent; all new genetic resources share the key
                            // "0".
                            if (lastAPILogdeteailWeighing == null)
                            {
                                SaveApiLog("sync", "GeneticResourceShow", true, string.Empty, 0, currentUserSynchronization.idApp, String.Format("{0}", item_genetic_resource.genetic_resource.idApp));
                            }
                            else
                            {
                                lastAPILogdeteailWeighing.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo
                                UpdateApilog(lastAPILogdeteailWeighing);
                            }
                            if (item_genetic_resource.genetic_resource.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                item_genetic_resource.genetic_resource.updatedAtApp = item_genetic_resource.genetic_resource.updated_at;
                                item_genetic_resource.genetic_resource.owner_idApp = currentUserSynchronization.idApp;
                                item_genetic_resource.genetic_resource.User = currentUserSynchronization;
                                data.InsertGenetic(item_genetic_resource.genetic_resource);
                            }
                            else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                GeneticResource currentGeneticUpdate;

                                if (item_genetic_resource.genetic_resource.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    currentGeneticUpdate = data.GetGeneticValbetra(item_genetic_resource.genetic_resource.id);
                                else
                                    currentGeneticUpdate = data.GetGeneticApp(item_genetic_resource.genetic_resource.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (currentGeneticUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateGeneticResource = new GeneticResource(); // Instancio un objeto de tipo GeneticResource para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    updateGeneticResource = item_genetic_resource.genetic_resource;
                                    updateGeneticResource.idApp = currentGeneticUpdate.idApp;
                                    updateGeneticResource.owner_idApp = currentUserSynchronization.idApp;
                                    updateGeneticResource.updatedAtApp = item_genetic_resource.genetic_resource.updated_at;

                                    data.UpdateGeneticResource(updateGeneticResource);
                                }
                            }
                        }
                        updateObjectsWithUser(currentUserSynchronization);
                    }

                    //El método devuelve siempre distinto de null
                    return new List<GeneticResource.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<GeneticResource.RootObject>();
            }
        }

        /// <summary>
        /// Realiza la sincronizacion de los "UserGrant"
        /// 
        /// Creado: 03/11/2017 11:54 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <returns></returns>
        public async Task<List<UserGrant.RootObject>> userGrantSynchronization(User currentUser, string user_grant_email, int user_grant_id)
        {
            // Grants have no owner here: neither insert nor update sets owner_idApp, and
            // updateObjectsWithUser is not called. Returns null when the server answer is null.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "UserGrant", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");
                    var userGrant = new List<UserGrant>();

                    if (user_grant_id != 0)
                    {
                        // The query takes a user id: user_grant_id with a grant, currentUser.id
                        // without one.
                        userGrant = data.GetUserGrantsUpdated(user_grant_id, dateLastApilog); // Obtengo las UserGrants que el usuario modifico luego de la ultima sincronización 
                    }
                    else
                    {
                        userGrant = data.GetUserGrantsUpdated(currentUser.id, dateLastApilog); // Obtengo las UserGrants que el usuario modifico luego de la ultima sincronización 
                    }

                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    var allUserGrantsResult = await connectionSync.synchronizationUserGrants(currentUser, userGrant, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    if (allUserGrantsResult == null) // Si recibo null significa que no sincronizó nada con el servidor de Valbetra, entonces salgo del método.
                        return null;

                    if (allUserGrantsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null) // guardo de forma correcta el APILog de UserGrant ya que es la primera vez que se ejecuta y no existe un UserGrant anterior.
                        {
                            SaveApiLog("sync", "UserGrant", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            UpdateApilog(lastApilog);
                        }

                        foreach (var item_provider in allUserGrantsResult)//Comienzo a guardar la información localmente
                        {

                            //------------------------------------------------------------------------------------

                            //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                            //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                            //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                            //                                         cuando son muchos.
                            // 
                            //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                            var lastAPILogdeteailControlDetail = data.LastApiLog("sync", "UserGrantShow", true, currentUserSynchronization.idApp, String.Format("{0}", item_provider.user_grant.idApp));

                            if (lastAPILogdeteailControlDetail == null)
                            {
                                SaveApiLog("sync", "UserGrantShow", true, string.Empty, 0, currentUserSynchronization.idApp, String.Format("{0}", item_provider.user_grant.idApp));
                            }
                            else
                            {
                                lastAPILogdeteailControlDetail.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo
                                UpdateApilog(lastAPILogdeteailControlDetail);
                            }

                            //------------------------------------------------------------------------------------
                            if (item_provider.user_grant.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                item_provider.user_grant.updatedAtApp = item_provider.user_grant.updated_at;
                                data.InsertUserGrant(item_provider.user_grant);
                            }
                            else //Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {

                                UserGrant userGrantToUpdate;

                                if (item_provider.user_grant.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    userGrantToUpdate = data.GetUserGrant(item_provider.user_grant.id);
                                else
                                    userGrantToUpdate = data.GetUserGrantApp(item_provider.user_grant.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (userGrantToUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateUserGrant = new UserGrant(); // Instancio un objeto de tipo UserGrant para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    updateUserGrant = item_provider.user_grant;
                                    updateUserGrant.idApp = userGrantToUpdate.idApp;
                                    updateUserGrant.updatedAtApp = item_provider.user_grant.updated_at;
                                    // item_provider.user_grant is the same object as
                                    // updateUserGrant, so the idApp and stamp set above are
                                    // included.
                                    data.UpdateUserGrant(item_provider.user_grant);
                                }
                            }
                        }
                    }
                    //El método devuelve siempre distinto de null
                    return new List<UserGrant.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<UserGrant.RootObject>();
            }
        }

        public async Task<User.RootObject> userSynchronization(User currentUser)
        {
            // Logs in again with the stored credentials and refreshes the local user row. The
            // token uses the layout built at sign up: email, password, device id and a fixed tag
            // joined by '%'.
            try
            {
                string idDevice = DependencyService.Get<IDevice>().GetIdentifier();
                var loginSync = Global.Encrypt(currentUser.email_address + "%" + currentUser.pass + "%" + idDevice + "%" + "xamarin_app");

                var connectionSync = new ConnectionValbetraAsync();

                var resultUserSync = await connectionSync.loginValbetra(loginSync);


                // Both fields arrive encrypted and are stored after Global.Decrypt, as the token
                // is at sign up.
                resultUserSync.user.api_license = Global.Decrypt(resultUserSync.user.api_license);
                resultUserSync.user.token = Global.Decrypt(resultUserSync.user.token);

                using (var data = new DataAccess())
                {
                    
                    // Looks the user up by server id. The parameter is reused, so after this line
                    // it no longer holds the caller's user.
                    currentUser = data.GetUser(resultUserSync.user.id);//busco si el usuario existe

                    if (currentUser == null)                  
                    {
                        data.InsertUser(resultUserSync.user);
                        return resultUserSync;
                    }
                    else
                    {
                        // Copies the local key so UpdateUser hits the existing row instead of
                        // adding one.
                        resultUserSync.user.idApp = currentUser.idApp;
                        data.UpdateUser(resultUserSync.user);
                        return resultUserSync;
                    }                        

                    
                }
            }
            catch (Exception ess)
            {
                // On any failure the caller gets a default RootObject, not null.
                var msjError = ess.Message;
                return new User.RootObject();
            }
        }


        public async Task<List<Animal.RootObject>> animalsSynchronizationByHerd(User currentUser, string user_grant_email, int user_grant_id, Herd currentHerd)
        {
            // Herd-scoped animal sync: sends this herd's changed animals, stores the answer, then
            // relinks the herd's animal list through updateAnimalsWithHerd.
            try // Atrapo la posible excepcion que se pueda llegar a producir
            {
                using (var data = new DataAccess())
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    //obtengo la ultima vez que se realizo un api Log por cada animal relacionado con el rodeo;
                    var lastDateApiLog = data.LastApiLog("sync", "AnimalByHerd", true, currentUserSynchronization.idApp, currentHerd.idApp.ToString());

                    DateTime dateLastApilog;

                    // The start date is kept per herd: the log's object_id is the herd's local id,
                    // e.g. "12" for herd idApp 12.
                    if (lastDateApiLog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastDateApiLog.DateAt;
                    }
                    
                    var timesapi = dateLastApilog.ToString("yyyyMMddHHmmss");

                    var animals = new List<Animal>();

                    if (user_grant_id != 0)
                    {
                        animals = data.GetAnimalsUpdatedByHerd(currentUserSynchronization.idApp, dateLastApilog, currentHerd); // Obtengo los animales que el usuario sincronizo luego de la ultima vez que se sinronizo
                    }
                    else
                    {
                        animals = data.GetAnimalsUpdatedByHerd(currentUser.idApp, dateLastApilog, currentHerd); // Obtengo los animales que el usuario sincronizo luego de la ultima vez que se sinronizo
                    }

                    foreach (var item in animals)
                    {
                        // Every outgoing animal gets this herd's server id, overriding the herd_id
                        // it had.
                        item.herd_id = currentHerd.id;
                    }

                    var connectionSync = new ConnectionValbetraAsync(); //instancio un objeto de tipo ConnectionValbetra, que es donde esta el metodo que sincroniza los compramos.
                    // The herd is passed to the connection here, where the unscoped sync passes
                    // null.
                    var allAnimalsResult = await connectionSync.synchronizationAnimals(currentUser, animals, user_grant_email, currentUserSynchronization.idApp, timesapi,currentHerd);

                    if (allAnimalsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // Read again after the await, as in animalsSynchronization.
                        var lastApilogByHerd = data.LastApiLog("sync", "AnimalByHerd", true, currentUserSynchronization.idApp, currentHerd.idApp.ToString());

                        if (lastApilogByHerd == null)
                        {
                            SaveApiLog("sync", "AnimalByHerd", true, string.Empty, 0, currentUserSynchronization.idApp, currentHerd.idApp.ToString());
                        }
                        else
                        {
                            lastApilogByHerd.DateAt = DateTime.UtcNow;
                            UpdateApilog(lastApilogByHerd);
                        }

                        //guardo los elementos que pueden existir en el rodeo en una lista para luego utilizarlos y actualizarlos
                        var listAnimalsCurrentHerd = data.HerdShow_GetAnimals(currentHerd.idApp);

                        //------------------------------------------------------------------------------------
                        foreach (var animalCurrentHerd in allAnimalsResult.ToList())
                        {
                            // que existe esto? porque este metodo de guardado y actualizado sirve para sincronizar todos los rodeos y animales, Pero en este método también hago sincronización solo por rodeo,
                            // es porque entro aquí y realizo las acciones necesarias. 

                            if (animalCurrentHerd.animal.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                //------------ Busco si existe un animal "nuevo" con el idApp == 0 y que estemos guardando por rodeo, si es asi no lo guardaria de nuevo y solo lo actualizaria
                                var animal_idApp = data.GetAnimal_idAppByRpNumber(animalCurrentHerd.animal.rp_number, currentUserSynchronization.idApp); // comparo si me falta el id Local del animal, de ser asi lo pido ya que no se encuentra en la tabla valbetra

                                if (animal_idApp == 0) // significa que no encontro un animal con ese rp_number so insertaria uno nuevo
                                {
                                    // A new animal is stored under this herd and owner and
                                    // appended to the list passed to updateAnimalsWithHerd.
                                    animalCurrentHerd.animal.updatedAtApp = animalCurrentHerd.animal.updated_at;
                                    animalCurrentHerd.animal.Herd = currentHerd;
                                    animalCurrentHerd.animal.herd_idApp = currentHerd.idApp;
                                    animalCurrentHerd.animal.owner_idApp = currentUserSynchronization.idApp;
                                    data.InsertAnimal(animalCurrentHerd.animal);
                                    listAnimalsCurrentHerd.Add(animalCurrentHerd.animal);
                                }
                                else
                                {
                                    // si no es igual a cero significa que encontro el animal por "rp_number" y me buscaria el animal
                                    var animalExist = data.GetAnimal(animal_idApp);

                                    // A received animal with idApp 0 whose rp_number already
                                    // exists locally for this owner is not inserted again. The
                                    // existing row moves into this herd and takes the server's
                                    // update time, but keeps its other local fields.
                                    if (animalExist.herd_idApp == currentHerd.idApp)
                                    {
                                        animalExist.updatedAtApp = animalCurrentHerd.animal.updated_at;
                                        animalExist.Herd = currentHerd;
                                        animalExist.herd_idApp = currentHerd.idApp;

                                        animalExist.owner_idApp = currentUserSynchronization.idApp;

                                        // "animalCurrentHerd" no tiene la nueva dirección, por eso solo le modifico el HerdID, no le actualizo la dirección.
                                        data.UpdateAnimal(animalExist);
                                    }
                                    else
                                    {
                                        animalExist.updatedAtApp = animalCurrentHerd.animal.updated_at;
                                        animalExist.Herd = currentHerd;
                                        animalExist.herd_idApp = currentHerd.idApp;

                                        animalExist.owner_idApp = currentUserSynchronization.idApp;

                                        // "animalCurrentHerd" no tiene la nueva dirección, por eso solo le modifico el HerdID, no le actualizo la dirección.
                                        data.UpdateAnimal(animalExist);
                                    }
                                }
                                //-----------------------------------
                            }
                            else// Es necesario actualizar la información que ya fue guardada localmente anteriormente: Actualizo todos
                            {
                                Animal animalToUpdate;

                                if (animalCurrentHerd.animal.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    animalToUpdate = data.GetAnimalValbetra(animalCurrentHerd.animal.id);
                                else
                                    animalToUpdate = data.GetAnimal(animalCurrentHerd.animal.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (animalToUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateAnimal = new Animal(); // Instancio un objeto de tipo Animal para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    // Unlike the unscoped sync, herd_idApp is not remapped here;
                                    // it stays as received.
                                    updateAnimal = animalCurrentHerd.animal;
                                    updateAnimal.idApp = animalToUpdate.idApp;
                                    updateAnimal.owner_idApp = currentUserSynchronization.idApp;
                                    updateAnimal.updatedAtApp = animalCurrentHerd.animal.updated_at;
                                    data.UpdateAnimal(updateAnimal);
                                }
                            }
                        }


                        // Sets the owner reference on the caller's own herd instance.
                        currentHerd.User = currentUserSynchronization;

                        // Only newly inserted animals were appended to the list. Animals matched
                        // by rp_number or updated by id are in it only if HerdShow_GetAnimals
                        // already returned them.
                        data.updateAnimalsWithHerd(listAnimalsCurrentHerd, currentHerd); // golpeo esta opcion que me inserta o actualiza los elementos que no se encontraban en la BD local, siempre y cuando estos cumplan con las condiciones


                        return new List<Animal.RootObject>();
                    }
                    else
                    {
                        // no se sincronizó nada
                        return new List<Animal.RootObject>();
                    }
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;

                return new List<Animal.RootObject>();

            }
        }

        /// <summary>
        /// Método encargado de sincronizar el detalle de un animal,, se sincroniza un animal por pedido, para que este metodo funcione correctamente
        /// seria necesario sincronizar los rodeos y los animales previemente
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="rp_number"></param>
        /// <returns></returns>
        public async Task<AnimalDetail.RootObject> animalDetailSynchronization(User currentUser, string user_grant_email, int user_grant_id, string rp_number, Animal animalBasic)
        {
            // Syncs one animal's detail, found by rp_number among the owner's animals. The request
            // is made as globalUser. The method always returns an empty RootObject, whatever
            // happened.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }
                    //obtengo el id del animal en especifico que requiero actualizar
                    Animal animal = new Animal();

                    // With a grant the animal is searched under the owner's idApp, otherwise under
                    // the logged user's. The result is null when no local animal has that
                    // rp_number, and is still sent as is.
                    if (user_grant_id != 0)
                    {
                        animal = data.GetAnimalByRpNumber(rp_number, currentUserSynchronization.idApp);
                    }
                    else
                    {
                        animal = data.GetAnimalByRpNumber(rp_number, currentUser.idApp);
                    }

                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    //obtengo la información del animal especifico que requiero actualizar
                    var resultAnimalDetailSync = await connectionSync.synchronizationAnimalDetail(globalUser, animal, user_grant_email, currentUserSynchronization.idApp, rp_number);

                    if (resultAnimalDetailSync != null) // si no llega información entonces no hay nada que sincronizar
                    {
                        if (resultAnimalDetailSync.animal != null)
                        {
                            // actualizo el log de la API Rest
                            ApiLog lastDateApiLog = data.LastApiLog("sync", "AnimalDetail", true, currentUserSynchronization.idApp, resultAnimalDetailSync.animal.rp_number);

                            // The log key is the rp_number from the answer, the same key the
                            // by-herd detail sync uses, so both move one shared date per animal.
                            if (lastDateApiLog == null)
                            {
                                SaveApiLog("sync", "AnimalDetail", true, string.Empty, 0, currentUserSynchronization.idApp, resultAnimalDetailSync.animal.rp_number);
                            }
                            else
                            {
                                lastDateApiLog.DateAt = DateTime.UtcNow;
                                UpdateApilog(lastDateApiLog);
                            }

                            // An existing detail is found by the local animal id the server
                            // echoed.
                            var resultAnimalDetail = data.GetAnimalDetail(resultAnimalDetailSync.animal.animalIdApp);

                            if (resultAnimalDetail == null) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                // The new detail is linked through the rp_number argument, not
                                // through the answer; it must match a local animal of the owner.
                                var currentAnimal = data.GetAnimalByRpNumber(rp_number, currentUserSynchronization.idApp);
                                resultAnimalDetailSync.animal.createdAtApp = DateTime.UtcNow;
                                resultAnimalDetailSync.animal.updatedAtApp = DateTime.UtcNow;
                                resultAnimalDetailSync.animal.owner_idApp = currentUserSynchronization.idApp;
                                resultAnimalDetailSync.animal.animalIdApp = currentAnimal.idApp;
                                data.InsertAnimalDetail(resultAnimalDetailSync.animal);
                            }
                            else //Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                var updateAnimal = new AnimalDetail(); // Instancio un objeto de tipo AnimalDetail para cargarle la informción obtenida antes de proceder a realizar la actualización
                                updateAnimal = resultAnimalDetailSync.animal;
                                updateAnimal.idApp = resultAnimalDetail.idApp;
                                updateAnimal.updatedAtApp = DateTime.UtcNow;
                                updateAnimal.owner_idApp = currentUserSynchronization.idApp;

                                data.UpdateAnimalDetail(updateAnimal);

                            }
                        }
                    }
                    return new AnimalDetail.RootObject();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new AnimalDetail.RootObject();
            }
        }



        /// <summary>
        /// Realiza la sincronizacion de todos los detalles de animales que tenga el rodeo "herd" por parámetro, como "Animal" es "Hijo" de "Herd"
        /// se eomprueba si el detalle del animal no existe localmente, de ser asi el detalle se guardaria de forma nueva, sino se actualizaria la información ya existente
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <returns></returns>
        public async Task<List<AnimalDetail.RootObject>> animalDetailsByHerdSynchronization(User currentUser, string user_grant_email, int user_grant_id,int herd_idValbetra)
        {
            // Downloads every animal detail of the herd with this server id. No local data is sent
            // and no herd-level log is read, so each call asks for the whole herd.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {

                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }


                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    //obtengo la información del animal especifico que requiero actualizar
                    var resultAnimalDetailSync = await connectionSync.synchronizationAnimalDetailsByHerd(globalUser, user_grant_email, currentUserSynchronization.idApp, herd_idValbetra);

                    if (resultAnimalDetailSync != null) // si no llega información entonces no hay nada que sincronizar
                    {
                        if (resultAnimalDetailSync.Count > 0) // si llegó algo 
                        {
                            foreach (var item in resultAnimalDetailSync)
                            {
                                var animalDetail = item.animal;
                                // actualizo el log de la API Rest

                                var lastDateApiLog = data.LastApiLog("sync", "AnimalDetail", true, currentUserSynchronization.idApp, animalDetail.rp_number);

                                // One log per animal, keyed by rp_number and shared with the
                                // single-animal detail sync.
                                if (lastDateApiLog == null)
                                {
                                    SaveApiLog("sync", "AnimalDetail", true, string.Empty, 0, currentUserSynchronization.idApp, animalDetail.rp_number);
                                }
                                else
                                {
                                    lastDateApiLog.DateAt = DateTime.UtcNow;
                                    UpdateApilog(lastDateApiLog);
                                }

                                // Matched by server id here, whereas the single-animal sync
                                // matches by local animal id.
                                var resultAnimalDetail = data.GetAnimalDetailValbetra(animalDetail.id);

                                if (resultAnimalDetail == null) // Es necesario guardarlo como nuevo, ya que no existe localmente
                                {
                                    // The new detail is linked to the local animal carrying the
                                    // answer's rp_number.
                                    var currentAnimal = data.GetAnimalByRpNumber(animalDetail.rp_number, currentUserSynchronization.idApp);
                                    animalDetail.createdAtApp = DateTime.UtcNow;
                                    animalDetail.updatedAtApp = DateTime.UtcNow;
                                    animalDetail.owner_idApp = currentUserSynchronization.idApp;
                                    animalDetail.animalIdApp = currentAnimal.idApp;
                                    data.InsertAnimalDetail(animalDetail);
                                }
                                else //Es necesario actualizar la información que ya fue guardada localmente anteriormente
                                {
                                    var updateAnimalDetail = new AnimalDetail(); // Instancio un objeto de tipo AnimalDetail para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    updateAnimalDetail = animalDetail;
                                    updateAnimalDetail.idApp = resultAnimalDetail.idApp;
                                    // Keeps the existing local animal link instead of the one the
                                    // server sent.
                                    updateAnimalDetail.animalIdApp = resultAnimalDetail.animalIdApp;
                                    updateAnimalDetail.updatedAtApp = DateTime.UtcNow;
                                    updateAnimalDetail.owner_idApp = currentUserSynchronization.idApp;

                                    data.UpdateAnimalDetail(updateAnimalDetail);
                                }
                            }
                        }
                    }
                    return new List<AnimalDetail.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<AnimalDetail.RootObject>();
            }

        }


        /// <summary>
        /// Realiza la sincronizacion de la informacion del usuario a traves de la obtencion de los "detalles de control" 
        /// que modificó y no sincronizó. 
        /// 
        /// Acciones de la sincronizacion: 
        /// 
        /// - Se conecta con el Servidor de Valbetra para enviar la información local
        /// - Recibe en retorno la información que haya modificado en la plataforma web
        /// - Verifica si la informacion recibida existe localmente, si no es asi la guarda. Si existe
        /// solo la actualiza.
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="currentAnimalControl"></param>
        /// <returns></returns>
        public async Task<List<ControlDetail.RootObject>> controlDetailsSynchronizationByAnimalControl(User currentUser, string user_grant_email, int user_grant_id, AnimalControl currentAnimalControl)
        {
            // Control-scoped detail sync: the start date is kept per AnimalControl local id, new
            // details are deduplicated by server id, and the control's detail list is relinked at
            // the end.
            try // Atrapo la posible excepcion que se pueda llegar a producir
            {
                using (var data = new DataAccess())
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    var connectionSync = new ConnectionValbetraAsync(); //instancio un objeto de tipo ConnectionValbetra, que es donde esta el metodo que sincroniza los compramos.                    

                    //Obtengo la ultima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "ControlDetailByAnimalControl", true, currentUserSynchronization.idApp, currentAnimalControl.idApp.ToString());

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");

                    var controlDetails = new List<ControlDetail>();

                    if (user_grant_id != 0)
                    {
                        // Both branches filter by a local idApp.
                        controlDetails = data.GetControlDetailsUpdatedByAnimalControl(currentUserSynchronization.idApp, dateLastApilog, currentAnimalControl); // Obtengo los detalles de control que pertenecen al AnimalControl y fueron modificados por el usuario
                    }
                    else
                    {
                        controlDetails = data.GetControlDetailsUpdatedByAnimalControl(currentUser.idApp, dateLastApilog, currentAnimalControl); // Obtengo los detalles de control que pertenecen al AnimalControl y fueron modificados por el usuario
                    }

                    var allControlDetailsResult = await connectionSync.synchronizationControlDetails(currentUser, controlDetails, user_grant_email, currentUserSynchronization.idApp, times_api, currentAnimalControl);

                    if (allControlDetailsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null)
                        {
                            SaveApiLog("sync", "ControlDetailByAnimalControl", true, string.Empty, 0, currentUserSynchronization.idApp, currentAnimalControl.idApp.ToString());
                        }
                        else
                        {
                            lastApilog.DateAt = DateTime.UtcNow;
                            UpdateApilog(lastApilog);
                        }

                        //guardo los elementos que pueden existir en el rodeo en una lista para luego utilizarlos y actualizarlos
                        var listControlDetailCurrentAnimalControl = data.AnimalControlShow_GetControlDetails(currentAnimalControl.idApp, currentAnimalControl.id);

                        foreach (var item_controlDetail in allControlDetailsResult)//Voy item controlDetail de los que traigo
                        {

                            //------------------------------------------------------------------------------------

                            //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                            //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                            //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                            //                                         cuando son muchos.
                            // 
                            //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                            var lastAPILogDetailAnimal = data.LastApiLog("sync", "ControlDetailShow", true, currentUserSynchronization.idApp, item_controlDetail.control_detail.idApp.ToString());

                            // Shares the "ControlDetailShow" key with the other detail syncs, so
                            // this write also moves the start date controlDetailSynchronizationNew
                            // reads.
                            if (lastAPILogDetailAnimal == null)
                            {
                                SaveApiLog("sync", "ControlDetailShow", true, string.Empty, 0, currentUserSynchronization.idApp, item_controlDetail.control_detail.idApp.ToString());
                            }
                            else
                            {
                                lastAPILogDetailAnimal.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo

                                UpdateApilog(lastAPILogDetailAnimal);
                            }

                            //------------------------------------------------------------------------------------

                            if (item_controlDetail.control_detail.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                //------------ Busco si existe un detalle de control con el id del servidor, si es asi no lo guardaria de nuevo y solo lo actualizaria
                                int controlDetail_IdApp = data.GetControlDetail_ByIdValbetra(item_controlDetail.control_detail.id); // comparo si me falta el id Local del detalle, de ser asi lo pido ya que no se encuentra en la tabla valbetra

                                if (controlDetail_IdApp == 0) // significa que no encontro un detalle con ese id so insertaria uno nuevo
                                {
                                    // Stored under the given control and owner, and appended to
                                    // the list relinked at the end.
                                    item_controlDetail.control_detail.updatedAtApp = item_controlDetail.control_detail.updated_at;
                                    item_controlDetail.control_detail.AnimalControl = currentAnimalControl;
                                    item_controlDetail.control_detail.animal_control_idApp = currentAnimalControl.idApp;
                                    item_controlDetail.control_detail.owner_idApp = currentUserSynchronization.idApp;
                                    data.InsertControlDetail(item_controlDetail.control_detail);
                                    listControlDetailCurrentAnimalControl.Add(item_controlDetail.control_detail);
                                }
                                else
                                {
                                    // si no es igual a cero significa que encontro el detalle y me lo buscaria
                                    var controlDetailExist = data.GetControlDetailApp(controlDetail_IdApp);

                                    // A detail already stored under the same server id is not
                                    // duplicated. It moves under this control and keeps its other
                                    // local fields.
                                    if (controlDetailExist.animal_control_idApp == currentAnimalControl.idApp)
                                    {
                                        controlDetailExist.updatedAtApp = item_controlDetail.control_detail.updated_at;
                                        controlDetailExist.AnimalControl = currentAnimalControl;
                                        controlDetailExist.animal_control_idApp = currentAnimalControl.idApp;
                                        controlDetailExist.owner_idApp = currentUserSynchronization.idApp;

                                        data.UpdateControlDetail(controlDetailExist);
                                    }
                                    else
                                    {
                                        controlDetailExist.updatedAtApp = item_controlDetail.control_detail.updated_at;
                                        controlDetailExist.AnimalControl = currentAnimalControl;
                                        controlDetailExist.animal_control_idApp = currentAnimalControl.idApp;
                                        controlDetailExist.owner_idApp = currentUserSynchronization.idApp;

                                        data.UpdateControlDetail(controlDetailExist);
                                    }
                                }
                            }
                            else //Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {

                                ControlDetail controlDetailUpdate;

                                if (item_controlDetail.control_detail.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    controlDetailUpdate = data.GetControlDetail(item_controlDetail.control_detail.id);
                                else
                                    controlDetailUpdate = data.GetControlDetailApp(item_controlDetail.control_detail.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (controlDetailUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateControlDetail = new ControlDetail(); // Instancio un objeto de tipo ControlDetail para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    // On this path the owner and parent stay as received; only
                                    // idApp and the stamp are replaced.
                                    updateControlDetail = item_controlDetail.control_detail;
                                    updateControlDetail.idApp = controlDetailUpdate.idApp;// me aseguro de que el idApp de la base de datos local se guarde para hacer el update correspondiente
                                    updateControlDetail.updatedAtApp = item_controlDetail.control_detail.updated_at;
                                    data.UpdateControlDetail(updateControlDetail);
                                }
                            }
                        }

                        // Sets the owner reference on the caller's own control instance.
                        currentAnimalControl.User = currentUserSynchronization;

                        // Only newly inserted details were appended; details matched by server id
                        // are in it only if the initial query returned them.
                        data.updateControlDetailsWithAnimalControl(listControlDetailCurrentAnimalControl, currentAnimalControl);


                        return new List<ControlDetail.RootObject>();
                    }
                    else
                    {
                        // no se sincronizó nada
                        return new List<ControlDetail.RootObject>();
                    }
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<ControlDetail.RootObject>();
            }
        }
         
        /// <summary>
        /// Realiza la sincronizacion de la informacion del usuario a traves de la obtencion de un "detalles de control" en particular
        /// que modificó y no sincronizó. 
        /// 
        /// Acciones de la sincronizacion: 
        /// 
        /// Atenta directamente contra el ID del detalle de control que se encuentra asociado al id del animalControl(Ya que le interesa esta vista)
        /// 
        /// - Se conecta con el Servidor de Valbetra para enviar la información local
        /// - Recibe en retorno la información que haya modificado en la plataforma web
        /// - Verifica si la informacion recibida existe localmente, si no es asi la guarda. Si existe
        /// solo la actualiza.
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="currentControlDetail"></param>
        /// <returns></returns>
        public async Task<ControlDetail.RootObject> controlDetailSynchronizationNew(User currentUser, string user_grant_email, int user_grant_id, ControlDetail currentControlDetail)
        {
            // Syncs a single control detail. The start date is the detail's own
            // "ControlDetailShow" log, which the list syncs also update per item, so any of them
            // moves it.
            try // Atrapo la posible excepcion que se pueda llegar a producir
            {
                using (var data = new DataAccess())
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    //Obtengo la ultima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "ControlDetailShow", true, currentUserSynchronization.idApp, currentControlDetail.idApp.ToString());

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");

                    ControlDetail controlDetails = new ControlDetail();

                    if (user_grant_id != 0)
                    {
                        controlDetails = data.GetControlDetailUpdatedValbetra(user_grant_id, dateLastApilog, currentControlDetail.idApp); // Obtengo el detalle de control si fue modificado por el usuario
                    }
                    else
                    {
                        controlDetails = data.GetControlDetailUpdated(currentUser.idApp, dateLastApilog, currentControlDetail.idApp); // Obtengo el detalle de control si fue modificado por el usuario
                    }


                    var connectionSync = new ConnectionValbetraAsync(); //instancio un objeto de tipo ConnectionValbetra, que es donde esta el metodo que sincroniza los compramos.
                    var resultControlDetailSync = await connectionSync.synchronizationControlDetail(currentUser, controlDetails, user_grant_email, currentUserSynchronization.idApp, times_api);

                    if (resultControlDetailSync != null) // si no llego informacion entonces no hay nada que actualizar
                    {
                        if (resultControlDetailSync.control_detail != null)
                        {
                            //actualizo la información del ApiLog "ControlDetailShow" que es el anvalizado en el caso de actualización de un unico control detail

                            if (lastApilog == null)
                            {
                                // A new log is keyed by the idApp in the answer, which can differ
                                // from the key read above for currentControlDetail.
                                SaveApiLog("sync", "ControlDetailShow", true, string.Empty, 0, currentUserSynchronization.idApp, resultControlDetailSync.control_detail.idApp.ToString());
                            }
                            else
                            {
                                lastApilog.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo
                                UpdateApilog(lastApilog);
                            }

                            //Antes de almacenar y actualizar tengo que trer el local id del AnimalControl 
                            var animalControlFix = data.getAnimalControlValbetra(resultControlDetailSync.control_detail.animal_control_id);

                            int animal_control_idApp;

                            // A parent control not stored locally gives 0 as parent id and a null
                            // reference on insert.
                            if (animalControlFix == null)
                            {
                                animal_control_idApp = 0;
                            }
                            else
                            {
                                animal_control_idApp = animalControlFix.idApp;
                            }

                            if (resultControlDetailSync.control_detail.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                resultControlDetailSync.control_detail.updatedAtApp = resultControlDetailSync.control_detail.updated_at;
                                resultControlDetailSync.control_detail.owner_idApp = currentUserSynchronization.idApp;
                                resultControlDetailSync.control_detail.animal_control_idApp = animal_control_idApp; //seteo el idApp del animalControl
                                resultControlDetailSync.control_detail.AnimalControl = animalControlFix; //La API no  me trae este campo, entonces le seteo el que ya tenia
                                data.InsertControlDetail(resultControlDetailSync.control_detail);
                            }
                            else //Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                ControlDetail controlDetailUpdate;

                                if (resultControlDetailSync.control_detail.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    controlDetailUpdate = data.GetControlDetail(resultControlDetailSync.control_detail.id);
                                else
                                    controlDetailUpdate = data.GetControlDetailApp(resultControlDetailSync.control_detail.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (controlDetailUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {

                                    var updateControlDetail = new ControlDetail();
                                    updateControlDetail = resultControlDetailSync.control_detail;
                                    updateControlDetail.idApp = controlDetailUpdate.idApp;
                                    // The update keeps the parent link of the detail passed in,
                                    // not the one resolved above.
                                    updateControlDetail.animal_control_idApp = currentControlDetail.animal_control_idApp;
                                    updateControlDetail.updatedAtApp = resultControlDetailSync.control_detail.updated_at;
                                    updateControlDetail.owner_idApp = currentUserSynchronization.idApp;

                                    data.UpdateControlDetail(updateControlDetail);
                                }
                            }
                        }
                    }

                    //Lo que retorno no se utiliza para nada, es por esto que no importé si el resulatdo es null o si tiene algo
                    return new ControlDetail.RootObject();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new ControlDetail.RootObject();
            }
        }

        /// <summary>
        /// Realiza la sincronizacion de los "AnimalEvent"
        /// 
        /// Creado: 9/1/2018 15:40 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="animalEventBasicUser"></param>
        /// <returns></returns>
        public async Task<List<AnimalEvent.RootObject>> animalEventsSynchronization(User currentUser, string user_grant_email, int user_grant_id, AnimalEvent animalEventBasicUser)
        {
            // Same flow as the herd sync. Events refer to animals by rp_number, and the log date
            // is moved to now before it is written back.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {

                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "AnimalEvent", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");
                    var animalEvent = new List<AnimalEvent>();

                    if (user_grant_id != 0)
                    {
                        animalEvent = data.GetAnimalEventsUpdatedValbetra(user_grant_id, dateLastApilog); // Obtengo las AnimalEvents que el usuario modifico luego de la ultima sincronización 
                    }
                    else
                    {
                        animalEvent = data.GetAnimalEventsUpdated(currentUser.idApp, dateLastApilog); // Obtengo las AnimalEvents que el usuario modifico luego de la ultima sincronización 
                    }
                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    //Completo el id del servidor del animal (por su rp_number) en los que todavia no lo tienen
                    foreach (var itemAnimalEvent in animalEvent)
                    {
                        // An event recorded offline may lack animal_id, so the animal is looked up
                        // by rp_number among the owner's animals. Without a match, 0 is sent.
                        if (itemAnimalEvent.animal_id == 0)
                        {
                            Animal currentAnimal2 = data.GetAnimalByRpNumber(itemAnimalEvent.rp_number, currentUserSynchronization.idApp);
                            if (currentAnimal2 != null)
                                itemAnimalEvent.animal_id = currentAnimal2.id;
                        }
                    }

                    var allAnimalEventsResult = await connectionSync.synchronizationAnimalEvents(currentUser, animalEvent, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    if (allAnimalEventsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null)
                        {
                            SaveApiLog("sync", "AnimalEvent", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            lastApilog.DateAt = DateTime.UtcNow;
                            UpdateApilog(lastApilog);
                        }

                        foreach (var item_animalEvent in allAnimalEventsResult)//Comienzo a guardar la información localmente
                        {

                            //------------------------------------------------------------------------------------

                            //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                            //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                            //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                            //                                         cuando son muchos.
                            // 
                            //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                            var lastAPILogdeteailAnimalEvent = data.LastApiLog("sync", "AnimalEventShow", true, currentUserSynchronization.idApp, String.Format("{0}", item_animalEvent.animal_event.idApp));

                            // Keyed by the idApp as sent; all new events share the key "0".
                            if (lastAPILogdeteailAnimalEvent == null)
                            {
                                SaveApiLog("sync", "AnimalEventShow", true, string.Empty, 0, currentUserSynchronization.idApp, String.Format("{0}", item_animalEvent.animal_event.idApp));
                            }
                            else
                            {
                                lastAPILogdeteailAnimalEvent.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo
                                UpdateApilog(lastAPILogdeteailAnimalEvent);
                            }
                            if (item_animalEvent.animal_event.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                item_animalEvent.animal_event.updatedAtApp = item_animalEvent.animal_event.updated_at;
                                item_animalEvent.animal_event.owner_idApp = currentUserSynchronization.idApp;
                                item_animalEvent.animal_event.User = currentUserSynchronization;
                                data.InsertAnimalEvent(item_animalEvent.animal_event);
                            }
                            else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                AnimalEvent currentAnimalEventUpdate;

                                if (item_animalEvent.animal_event.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    currentAnimalEventUpdate = data.GetAnimalEventValbetra(item_animalEvent.animal_event.id);
                                else
                                    currentAnimalEventUpdate = data.GetAnimalEvent(item_animalEvent.animal_event.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (currentAnimalEventUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateAnimalEvent = new AnimalEvent(); // Instancio un objeto de tipo AnimalEvent para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    updateAnimalEvent = item_animalEvent.animal_event;
                                    updateAnimalEvent.idApp = currentAnimalEventUpdate.idApp;
                                    updateAnimalEvent.owner_idApp = currentUserSynchronization.idApp;
                                    updateAnimalEvent.updatedAtApp = item_animalEvent.animal_event.updated_at;

                                    data.UpdateAnimalEvent(updateAnimalEvent);
                                }
                            }
                        }
                        updateObjectsWithUser(currentUserSynchronization);
                    }

                    //El método devuelve siempre distinto de null
                    return new List<AnimalEvent.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<AnimalEvent.RootObject>();
            }
        }

        /// <summary>
        /// Realiza la sincronizacion de los "Farm"
        /// 
        /// Creado: 10/10/2017 10:34 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <param name="farmBasicUser"></param>
        /// <returns></returns>
        public async Task<List<Farm.RootObject>> Farmsynchronization(User currentUser, string user_grant_email, int user_grant_id, Farm farmBasicUser)
        {
            // Farm sync. Unlike its siblings, it has no Count check and writes no whole-list log
            // here: lastApilog is handed to the connection as is, and only per-farm logs are
            // saved.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    // globalUser is read at construction and can be null, e.g. when the instance
                    // was created before a global user was set. The caller's user then stands in
                    // for this and later calls on the instance.
                    if (globalUser == null)
                        globalUser = currentUser;

                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "Farm", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");

                    var farms = new List<Farm>();

                    if (user_grant_id != 0)
                    {
                        farms = data.GetFarmsUpdatedValbetra(user_grant_id, dateLastApilog);
                    }
                    else
                    {
                        farms = data.GetFarmsUpdated(currentUser.idApp, dateLastApilog); // Obtengo los campos que el usuario modifico luego de la ultima vez que se sinronizo
                    }
                    
                    var connectionSync = new ConnectionValbetraAsync(); //instancio un objeto de tipo ConnectionValbetra, que es donde esta el metodo que sincroniza los compramos.
                    // The whole-list log itself is passed, not only its date.
                    var allFarmsResult = await connectionSync.synchronizationFarms(currentUser, farms, user_grant_email, currentUserSynchronization.idApp, times_api, lastApilog);

                    foreach (var item in allFarmsResult) // Función nueva de guardado: en esta sincronización se atrapan todos los Farms nuevos, editados, eliminados. Esta implementación no me convence asi que se llevará mucho tiempo de funcionamiento y testing
                    {                     

                        //------------------------------------------------------------------------------------

                        //creo un Api Log de detalle de animal :( Sinceramente en este punto no me gusta, pero era necesario comprar que se bajo o no el detalle correspondiente a este animal
                        //                                         hice ajustes necesarios en la api, comprobacion al traer los detalles y demas y parecia estar todo funcionando;
                        //                                         me arriseste a seguir probando para detectar que habia una falla al momento de sincronizar los animales
                        //                                         cuando son muchos.
                        // 
                        //                                         La idea de este log es poder obtener siempre la fecha de la ultima sincronización y asi comparar en el servidor si hay algo nuevo que bajar

                        var lastAPILogdeteailAnimal = data.LastApiLog("sync", "Farm", true, currentUserSynchronization.idApp, String.Format("{0}",item.farm.idApp));

                        // Per-farm logs share the name "Farm" with the whole-list log and differ
                        // only by object_id. That is the farm's idApp as sent, so "0" for every
                        // new farm, while the list log has an empty object_id.
                        if (lastAPILogdeteailAnimal == null)
                        {
                            SaveApiLog("sync", "Farm", true, string.Empty, 0, currentUserSynchronization.idApp, String.Format("{0}", item.farm.idApp));
                        }
                        else
                        {
                            lastAPILogdeteailAnimal.DateAt = DateTime.UtcNow;  // actualizo la fecha del apilog solo si encontro algo
                            UpdateApilog(lastAPILogdeteailAnimal);
                        }

                        //------------------------------------------------------------------------------------

                        if (item.farm.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                        {
                            item.farm.updated_atApp = item.farm.updated_at;
                            item.farm.owner_idApp = currentUserSynchronization.idApp;
                            item.farm.User = currentUserSynchronization;
                            data.InsertFarm(item.farm);
                        }
                        else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                        {
                            Farm currentFarmUpdate;

                            if (item.farm.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                currentFarmUpdate = data.GetFarmValbetra(item.farm.id);
                            else
                                currentFarmUpdate = data.GetFarmApp(item.farm.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo
                            if (currentFarmUpdate != null) // comparo que no sea null para evitar errores inesperados
                            {
                                var updateFarm = new Farm(); // Instancio un objeto de tipo Farm para cargarle la informción obtenida antes de proceder a realizar la actualización
                                updateFarm = item.farm;
                                updateFarm.idApp = currentFarmUpdate.idApp;
                                updateFarm.owner_idApp = currentUserSynchronization.idApp;
                                updateFarm.updated_atApp = item.farm.updated_at;

                                data.UpdateFarm(updateFarm);
                            }

                            //----------------------
                            //agrego el metodo para recuperar los rodeos que no tenian "Farm"
                            var herdsWithoutFarm = data.getHerdsWithoutFarm(currentUser.idApp);

                            // Runs for each farm taking the update branch, even when its local row
                            // was not found. Herds without a farm get this farm's server id and a
                            // fresh update stamp.
                            if (herdsWithoutFarm.Count > 0)
                            {

                                foreach (var herd in herdsWithoutFarm)
                                {
                                    herd.farm_id = item.farm.id;
                                    herd.updatedAtApp = DateTime.UtcNow;
                                    data.UpdateHerd(herd);
                                }
                            }
                        }
                    }


                    return new List<Farm.RootObject>();
                    
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<Farm.RootObject>();
            }
        }

        /// <summary>
        /// Realiza la sincronizacion de los "Note"
        /// 
        /// Creado: 11/10/2017 10:49 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="noteBasicUser"></param>
        /// <returns></returns>
        public async Task<List<Note.RootObject>> notesSynchronization(User currentUser, Note noteBasicUser)
        {
            // Notes always belong to the logged user: there is no grant parameter, and the owner
            // is found by currentUser.idApp.
            try
            {
                var connectionSync = new ConnectionValbetraAsync(); //instancio un objeto de tipo ConnectionValbetra, que es donde esta el metodo que sincroniza los compramos.
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {
                    currentUserSynchronization = data.GetUserApp(currentUser.idApp);
                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "Note", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");

                    var notes = data.GetNotesUpdated(currentUser.idApp, dateLastApilog); // Obtengo las notas que el usuario modifico luego de la ultima vez que se sinronizo
                    
                    
                    // No grant email or owner id is sent for notes.
                    var allNotesResult = await connectionSync.synchronizationNotes(currentUser, notes, times_api);

                    if (allNotesResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        // guardo el log de la aplicacion que realize la sincronizacion y el nombre de la aplicación, para obtenerlo en la proxima oportunidad que realice sincronizacion.

                        if (lastApilog == null)
                        {
                            SaveApiLog("sync", "Note", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            // The date is moved to now before the write.
                            lastApilog.DateAt = DateTime.UtcNow;
                            UpdateApilog(lastApilog);
                        }

                        foreach (var item_note in allNotesResult) // Función nueva de guardado: en esta sincronización se atrapan todos los Note nuevos, editados, eliminados. Esta implementación no me convence asi que se llevará mucho tiempo de funcionamiento y testing
                        {
                            if (item_note.note.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                item_note.note.updatedAtApp = item_note.note.updated_at;
                                item_note.note.createdAtApp = item_note.note.created_at;
                                item_note.note.owner_idApp = currentUserSynchronization.idApp;
                                item_note.note.owner_email = item_note.note.owner_email;
                                item_note.note.farm_name = item_note.note.farm_name;
                                item_note.note.User = currentUserSynchronization;
                                data.InsertNote(item_note.note);
                            }
                            else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                Note currentNoteUpdate;

                                if (item_note.note.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    currentNoteUpdate = data.GetNoteValbetra(item_note.note.id);
                                else
                                    currentNoteUpdate = data.GetNoteApp(item_note.note.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (currentNoteUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateNote = new Note(); // Instancio un objeto de tipo Note para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    updateNote = item_note.note;
                                    updateNote.idApp = currentNoteUpdate.idApp;
                                    updateNote.owner_idApp = currentUserSynchronization.idApp;
                                    updateNote.updatedAtApp = item_note.note.updated_at;

                                    data.UpdateNote(updateNote);
                                }
                            }
                        }
                        updateObjectsWithUser(currentUserSynchronization);
                    }


                    //El método devuelve siempre distinto de null
                    return new List<Note.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return new List<Note.RootObject>();
            }
        }

        /// <summary>
        /// Realiza la sincronización de los "Breeding" 
        ///
        /// CREADO: 21/12/2017 15:35 Hs
        /// </summary>
        /// <param name="currentUser">Usuario logeado</param>
        /// <param name="user_grant_email">Usuario invitado (puede ser null)</param>
        /// <param name="user_grant_id">Id del UserGrant para sincronizar la información (Si es = 0 entonces tomo la del usuario logeado)</param>
        /// <returns>Lista de RootObject de Breeding</returns>
        public async Task<List<Breeding.RootObject>> breedingSynchronization(User currentUser, string user_grant_email, int user_grant_id)
        {
            // Returns null on an exception, not an empty list, so callers must handle both.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "Breeding", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");
                    var breeding = new List<Breeding>();

                    if (user_grant_id != 0)
                    {
                        // With a grant, the query filters by the owner's idApp.
                        breeding = data.GetBreedingsUpdated(currentUserSynchronization.idApp, dateLastApilog); // Obtengo la Breeding que el usuario modifico luego de la ultima sincronización 
                    }
                    else
                    {
                        breeding = data.GetBreedingsUpdated(currentUser.idApp, dateLastApilog); // Obtengo la Breeding que el usuario modifico luego de la ultima sincronización 
                    }


                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    //Completo los ids del servidor del animal y del recurso genetico en los servicios que todavia no los tienen
                    foreach (var itemBreeding in breeding)
                    {
                        // Fills in both server ids from local rows when missing. Each stays 0 if
                        // the local row is gone or has no server id yet.
                        if (itemBreeding.animal_id == 0)
                        {
                            Animal currentAnimal2 = data.GetAnimal(itemBreeding.animal_idApp);
                            if (currentAnimal2 != null)
                                itemBreeding.animal_id = currentAnimal2.id;
                        }
                        if (itemBreeding.genetic_resource_id == 0)
                        {
                            GeneticResource currentGenetic2 = data.GetGeneticApp(itemBreeding.genetic_resource_idApp);
                            if (currentGenetic2 != null)
                                itemBreeding.genetic_resource_id = currentGenetic2.id;
                        }
                    }

                    var allBreedingsResult = await connectionSync.synchronizationBreedings(currentUser, breeding, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    if (allBreedingsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        foreach (var item_breeding in allBreedingsResult)//Comienzo a guardar la información localmente
                        {

                            
                            // Rows flagged for_delete are removed locally only when the server
                            // sent a local id; with idApp 0 there is nothing to delete.
                            if (item_breeding.breeding.for_delete == true) 
                            {
                                if (item_breeding.breeding.idApp != 0)
                                {
                                    var breedingLocal = data.GetBreedingApp(item_breeding.breeding.idApp);

                                    data.DeleteBreeding(breedingLocal);
                                }
                            }
                            else
                            {
                                if (item_breeding.breeding.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                                    {        
                                        item_breeding.breeding.updatedAtApp = item_breeding.breeding.updated_at;
                                        item_breeding.breeding.owner_idApp = currentUserSynchronization.idApp;
                                        item_breeding.breeding.User = currentUserSynchronization;
                                        // Server ids are mapped back to local ids, giving 0 when
                                        // the genetic resource or animal is not stored locally.
                                        item_breeding.breeding.genetic_resource_idApp = data.GetGeneticValbetra(item_breeding.breeding.genetic_resource_id)?.idApp ?? 0;
                                        item_breeding.breeding.animal_idApp = data.GetAnimalValbetra(item_breeding.breeding.animal_id)?.idApp ?? 0;
                                        // No insert is called here; storing the new breeding is
                                        // left to the BreedingValidates constructor, with an empty
                                        // Breeding as the previous state.
                                        var BreedingValidates = new BreedingValidates(new Breeding(), item_breeding.breeding);
                                    }
                                    else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                                    {
                                        Breeding currentBreedingUpdate;

                                        if (item_breeding.breeding.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                            currentBreedingUpdate = data.GetBreedingValbetra(item_breeding.breeding.id);
                                        else
                                            currentBreedingUpdate = data.GetBreedingApp(item_breeding.breeding.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                        if (currentBreedingUpdate != null) // comparo que no sea null para evitar errores inesperados
                                        {
                                            // Fetched again by local id, to compare the stored
                                            // state with the received one.
                                            var local = data.GetBreedingApp(currentBreedingUpdate.idApp);
                                            var updateBreeding = new Breeding(); // Instancio un objeto de tipo Breeding para cargarle la informción obtenida antes de proceder a realizar la actualización
                                            updateBreeding = item_breeding.breeding;
                                            updateBreeding.idApp = currentBreedingUpdate.idApp;
                                            updateBreeding.owner_idApp = currentUserSynchronization.idApp;
                                            updateBreeding.updatedAtApp = item_breeding.breeding.updated_at;

                                            if (local.status == updateBreeding.status && local.end_of_lactancy == updateBreeding.end_of_lactancy) // el mismo estado que el local (p. ej. lo que subi): sin un nuevo log
                                                data.updateBreeding(updateBreeding);
                                            else
                                            {
                                                // A change in status or end_of_lactancy is handed to
                                                // BreedingValidates with both states; this path does
                                                // not update the row here.
                                                var BreedingValidates = new BreedingValidates(local, updateBreeding);
                                            }
                                    }
                                }
                            }                            
                        }
                        // Unlike the other list syncs, the log is written only after every item
                        // has been processed. An exception while storing leaves the start date
                        // unchanged, so the same window is requested again.
                        updateObjectsWithUser(currentUserSynchronization);

                        if (lastApilog == null)
                        {
                            SaveApiLog("sync", "Breeding", true, string.Empty, 0, currentUserSynchronization.idApp, string.Empty);
                        }
                        else
                        {
                            lastApilog.DateAt = DateTime.UtcNow;
                            UpdateApilog(lastApilog);
                        }
                    }


                    //El método devuelve siempre distinto de null
                    return new List<Breeding.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
               return null;
            }
        }

        /// <summary>
        /// Realiza la sincronización de los "BreedingLog" 
        ///
        /// CREADO: 11/01/2018 12:55 Hs
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="user_grant_email"></param>
        /// <param name="user_grant_id"></param>
        /// <returns></returns>
        public async Task<List<BreedingLog.RootObject>> breedingLogSynchronization(User currentUser, string user_grant_email, int user_grant_id)
        {
            // Returns null on an exception.
            try
            {
                using (var data = new DataAccess()) //Conexion a la base de datos local
                {
                    if (user_grant_id != 0)
                    {
                        currentUserSynchronization = data.GetUser(user_grant_id);
                    }
                    else
                    {
                        currentUserSynchronization = data.GetUserApp(currentUser.idApp); // Obtengo el usuario logeado actualmente, que es el dueño de la información que se esta sincronizando
                    }

                    // Obtengo el ultimo Log de la API para obtener la fecha de la ultrima sincronización realizada
                    var lastApilog = data.LastApiLog("sync", "General", true, currentUserSynchronization.idApp, string.Empty);

                    DateTime dateLastApilog;

                    // The start date comes from the "General" log. This method reads it but never
                    // writes it, so it moves only when other code writes that log.
                    if (lastApilog == null)
                    {
                        dateLastApilog = new DateTime(2000, 1, 1);
                    }
                    else
                    {
                        dateLastApilog = lastApilog.DateAt;
                    }

                    var times_api = dateLastApilog.ToString("yyyyMMddHHmmss");
                    var breedingLog = new List<BreedingLog>();

                    if (user_grant_id != 0)
                    {
                        breedingLog = data.GetBreedingLogsUpdated(currentUserSynchronization.idApp, dateLastApilog); // Obtengo los BreedingLogs que el usuario modifico luego de la ultima sincronización 
                    }
                    else
                    {
                        breedingLog = data.GetBreedingLogsUpdated(currentUser.idApp, dateLastApilog); // Obtengo los BreedingLogs que el usuario modifico luego de la ultima sincronización 
                    }


                    var connectionSync = new ConnectionValbetraAsync(); // Para querer realizar los metodos de la API que se encuentran en el objeto ConnectionValbetra

                    //Completo el id del servidor del Breeding (y su animal) en los logs que todavia no lo tienen
                    foreach (var itemBreedingLog in breedingLog)
                    {
                        // Only logs that point to a local breeding but lack its server id are
                        // filled in; they take the breeding's server id and its animal's server
                        // id.
                        if (itemBreedingLog.breeding_id == 0 && itemBreedingLog.breeding_idApp != 0)
                        {
                            Breeding currentBreeding2 = data.GetBreedingApp(itemBreedingLog.breeding_idApp);
                            itemBreedingLog.breeding_id = currentBreeding2.id;
                            itemBreedingLog.animal_id = currentBreeding2.animal_id;
                        }
                    }

                    var allBreedingLogsResult = await connectionSync.synchronizationBreedingLogs(currentUser, breedingLog, user_grant_email, currentUserSynchronization.idApp, times_api); //Envio la información al servidor valbetra.

                    if (allBreedingLogsResult.Count > 0) // si existe algo, entonces guardo la información localmente de toda la que esta recibiendo del servidor.
                    {
                        foreach (var item_breedingLog in allBreedingLogsResult)//Comienzo a guardar la información localmente
                        {
                            if (item_breedingLog.breeding_log.idApp == 0) // Es necesario guardarlo como nuevo, ya que no existe localmente
                            {
                                item_breedingLog.breeding_log.updatedAtApp = item_breedingLog.breeding_log.updated_at;
                                item_breedingLog.breeding_log.owner_idApp = currentUserSynchronization.idApp;
                                item_breedingLog.breeding_log.User = currentUserSynchronization;
                                data.InsertBreedingLog(item_breedingLog.breeding_log);
                            }
                            else//Es necesario actualizar la información que ya fue guardada localmente anteriormente
                            {
                                BreedingLog currentBreedingLogUpdate;

                                if (item_breedingLog.breeding_log.idApp == -1) // Lo obtengo por el id del servidor, para modificarlo
                                    currentBreedingLogUpdate = data.GetBreedingLogValbetra(item_breedingLog.breeding_log.id);
                                else
                                    currentBreedingLogUpdate = data.GetBreedingLogApp(item_breedingLog.breeding_log.idApp); // Lo obtengo por el id de la base de datos local, para modificarlo

                                if (currentBreedingLogUpdate != null) // comparo que no sea null para evitar errores inesperados
                                {
                                    var updateBreedingLog = new BreedingLog(); // Instancio un objeto de tipo BreedingLog para cargarle la informción obtenida antes de proceder a realizar la actualización
                                    updateBreedingLog = item_breedingLog.breeding_log;
                                    updateBreedingLog.idApp = currentBreedingLogUpdate.idApp;
                                    updateBreedingLog.owner_idApp = currentUserSynchronization.idApp;
                                    updateBreedingLog.updatedAtApp = item_breedingLog.breeding_log.updated_at;

                                    data.updateBreedingLog(updateBreedingLog);
                                }
                            }
                        }
                        updateObjectsWithUser(currentUserSynchronization);
                    }


                    //El método devuelve siempre distinto de null
                    return new List<BreedingLog.RootObject>();
                }
            }
            catch (Exception ess)
            {
                var msjError = ess.Message;
                return null;
            }
        }

        /// <summary>
        /// Busca todas las instancias de los objetos guardados localmente y les asigna el dueño "owner_idApp = userObject.idApp;" y les settea el "User = userObject;"
        /// logrando que las nuevas tablas mantengan la información sin necesidad de bajarse nuevamente la misma.
        ///
        /// Nota: La función previa a este cambio era repetir el método POST de sincronización que realiza la obtencion de Rodeos, Animales y Eventos, y con la integración de esta
        /// función ya no es necesario activar estos métodos nuevamente, obteniendo el mismo resultado satisfactorio.
        /// 
        /// Creado: 09/11/2017 15:12 hs
        /// </summary>
        /// <param name="userObject">Usuario actual, este valor se puede pasar por la clase Global()</param>
        public void updateObjectsWithUser(User userObject)
        {
            // Loads each table's rows for userObject.idApp, sets owner and User on every row, and
            // hands the full list to the matching DataAccess method. Animals and control details
            // are not included.
            var allFarmsInfo = new List<Farm>(); // para guardar todos los datos del usuario actual
            var listFarms = new List<Farm>(); // para hacer las modificaciones de las tablas y llenarlas

            //Hago lo mismo para cada tabla ahora:
            var allHerdsInfo = new List<Herd>();
            var listHerds = new List<Herd>();

            var allHeatInfo = new List<Heat>();
            var listHeats = new List<Heat>();

            var allAnimalControlInfo = new List<AnimalControl>();
            var listAnimalControls = new List<AnimalControl>();

            var allAnimalEventInfo = new List<AnimalEvent>();
            var listAnimalEvents = new List<AnimalEvent>();

            var allGeneticInfo = new List<GeneticResource>();
            var listGenetics = new List<GeneticResource>();

            var allPrecipitationInfo = new List<Precipitation>();
            var listPrecipitations = new List<Precipitation>();

            var allWeighingInfo = new List<Weighing>();
            var listWeighings = new List<Weighing>();

            var allNoteInfo = new List<Note>();
            var listNotes = new List<Note>();

            var allBreedingInfo = new List<Breeding>();
            var listBreedings = new List<Breeding>();

            var allBreedingLogInfo = new List<BreedingLog>();
            var listBreedingLogs = new List<BreedingLog>();

            using (var data = new DataAccess()) //Conexion a la base de datos local
            {
                // Con esto obtengo todos los datos que tengo en cada tabla con respecto al usuario actual.
                var allFarmValues = data.GetFarmsApp(userObject.idApp);
                var allWeighingsValues = data.GetWeightsApp(userObject.idApp);
                var allHerdsValues = data.GetHerdsApp(userObject.idApp);
                var allHeatValues = data.GetHeatsApp(userObject.idApp);
                var allAnimalControlValues = data.GetAnimalControlsApp(userObject.idApp);
                var allAnimalEventValues = data.GetAnimalEventsApp(userObject.idApp);
                var allGeneticValues = data.GetGeneticsApp(userObject.idApp);
                var allPrecipitationValues = data.GetPrecipitationsApp(userObject.idApp);
                // Notes come from the group-by-farm query instead of a plain per-owner one.
                var allNoteValues = data.GetNotesGroupByFarm(userObject.idApp);
                var allBreedingValues = data.getBreedingsApp(userObject.idApp);
                // DateTime.MinValue, the earliest possible date, is the cutoff, so breeding logs
                // are taken regardless of age.
                allBreedingLogInfo.AddRange(data.GetBreedingLogsUpdated(userObject.idApp, DateTime.MinValue));

                // --------------------------- Inicio de actividades para el objeto "Farm"

                //Con el foreach recorro todos los datos obtenidos de la tabla y comienzo a modificar todos los Ids de las tablas extranjeras y a injectar la referencia al objeto "currentUser"
                foreach (var item_farm in allFarmValues)
                {
                    item_farm.owner_idApp = userObject.idApp; // Le asigno el id local del usuario actual, es decir al momento del login o cuando se ejecuta userObject
                    item_farm.User = userObject;// le asigno la referencia del objeto, es decir "mirame, soy el usuario que esta actualmente realizando las modificaciones y necesitas estos datos modificados tambien"
                    allFarmsInfo.Add(item_farm);
                }

                // con el metodo que nos brinda "DataAccess" hago un Delete y un Insert de los datos siguiendo  la dinámica de los idApp y la tablas extranjeras.
                data.updateFarmsWithUser(allFarmsInfo, userObject);



                // Con esto ya no debería recibir nulls en los campos que están siendo usados para devolver los valores necesarios 
                
                //------------------FINALIZA LA CONFIGURACION PARA EL OBJETO "FARM"------------------

                //------------------Comienza con el modelado para el objeto "Weighing"---------------

                foreach (var item_weighing in allWeighingsValues)
                {
                    item_weighing.owner_idApp = userObject.idApp;
                    item_weighing.User = userObject;
                    allWeighingInfo.Add(item_weighing);
                }

                // Tables are processed in a fixed order: farms, weighings, herds, heats, controls,
                // events, genetics, precipitations, notes, breedings, logs. There is no catch
                // here, so a failure stops the remaining tables and propagates to the caller's
                // catch.
                data.updateWeighingsWithUser(allWeighingInfo, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "Weighing"------------


                //------------------Comienza con el modelado para el objeto "Herd"---------------

                //Con el foreach recorro todos los datos obtenidos de la tabla y comienzo a modificar todos los Ids de las tablas extranjeras y a injectar la referencia al objeto "currentUser"
                foreach (var item_herd in allHerdsValues)
                {
                    item_herd.owner_idApp = userObject.idApp; // Le asigno el id local del usuario actual, es decir al momento del login o cuando se ejecuta userObject
                    item_herd.User = userObject;// le asigno la referencia del objeto, es decir "mirame, soy el usuario que esta actualmente realizando las modificaciones y necesitas estos datos modificados tambien"
                    allHerdsInfo.Add(item_herd);
                }

                // con el metodo que nos brinda "DataAccess" hago un Delete y un Insert de los datos siguiendo  la dinámica de los idApp y la tablas extranjeras.
                data.updateHerdsWithUser(allHerdsInfo, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "Herd"------------
                
                //------------------Comienza con el modelado para el objeto "Heat"---------------

                //Con el foreach recorro todos los datos obtenidos de la tabla y comienzo a modificar todos los Ids de las tablas extranjeras y a injectar la referencia al objeto "currentUser"
                foreach (var item_heat in allHeatValues)
                {
                    item_heat.owner_idApp = userObject.idApp; // Le asigno el id local del usuario actual, es decir al momento del login o cuando se ejecuta userObject
                    item_heat.User = userObject;// le asigno la referencia del objeto, es decir "mirame, soy el usuario que esta actualmente realizando las modificaciones y necesitas estos datos modificados tambien"
                    allHeatInfo.Add(item_heat);
                }

                // con el metodo que nos brinda "DataAccess" hago un Delete y un Insert de los datos siguiendo  la dinámica de los idApp y la tablas extranjeras.
                data.updateHeatsWithUser(allHeatInfo, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "Heat"------------



                //------------------Comienza con el modelado para el objeto "AnimalControl"---------------

                //Con el foreach recorro todos los datos obtenidos de la tabla y comienzo a modificar todos los Ids de las tablas extranjeras y a injectar la referencia al objeto "currentUser"
                foreach (var item_animalControl in allAnimalControlValues)
                {
                    item_animalControl.owner_idApp = userObject.idApp; // Le asigno el id local del usuario actual, es decir al momento del login o cuando se ejecuta userObject
                    item_animalControl.User = userObject;// le asigno la referencia del objeto, es decir "mirame, soy el usuario que esta actualmente realizando las modificaciones y necesitas estos datos modificados tambien"
                    allAnimalControlInfo.Add(item_animalControl);
                }

                // con el metodo que nos brinda "DataAccess" hago un Delete y un Insert de los datos siguiendo  la dinámica de los idApp y la tablas extranjeras.
                data.updateAnimalControlsWithUser(allAnimalControlInfo, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "AnimalControl"------------


                //------------------Comienza con el modelado para el objeto "AnimalEvent"---------------

                foreach (var item_animalEvent in allAnimalEventValues)
                {
                    item_animalEvent.owner_idApp = userObject.idApp;
                    item_animalEvent.User = userObject;
                    allAnimalEventInfo.Add(item_animalEvent);
                }

                data.updateAnimalEventsWithUser(allAnimalEventInfo, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "AnimalEvent"------------
                

                //------------------Comienza con el modelado para el objeto "Genetic"------------

                foreach (var item_genetic in allGeneticValues)
                {
                    item_genetic.owner_idApp = userObject.idApp;
                    item_genetic.User = userObject;
                    allGeneticInfo.Add(item_genetic);
                }

                data.updateGeneticsWithUser(allGeneticInfo, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "Genetic"------------

                //------------------Comienza con el modelado para el objeto "Precipitation"------------

                foreach (var item_precipitation in allPrecipitationValues)
                {
                    item_precipitation.owner_idApp = userObject.idApp;
                    item_precipitation.User = userObject;
                    allPrecipitationInfo.Add(item_precipitation);
                }

                data.updatePrecipitationsWithUser(allPrecipitationInfo, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "Precipitation"------------

                //------------------Comienza con el modelado para el objeto "Note"------------

                foreach (var item_note in allNoteValues)
                {
                    item_note.owner_idApp = userObject.idApp;
                    item_note.User = userObject;
                    allNoteInfo.Add(item_note);
                }

                data.updateNotesWithUser(allNoteInfo, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "Note"------------

                //------------------Comienza con el modelado para el objeto "Breeding"------------

                foreach (var item_breeding in allBreedingValues)
                {
                    item_breeding.owner_idApp = userObject.idApp;
                    item_breeding.User = userObject;
                    allBreedingInfo.Add(item_breeding);
                }

                data.updateBreedingsWithUser(allBreedingInfo, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "Breeding"------------

                //------------------Comienza con el modelado para el objeto "BreedingLog"------------

                foreach (var item_breedingLog in allBreedingLogInfo)
                {
                    item_breedingLog.owner_idApp = userObject.idApp;
                    item_breedingLog.User = userObject;
                    listBreedingLogs.Add(item_breedingLog);
                }

                data.updateBreedingLogsWithUser(listBreedingLogs, userObject);

                //------------FINALIZA LA CONFIGURACION PARA EL OBJETO "BreedingLog"------------
            }
        }

        /// <summary>
        /// Parameters run type, name, result, error, code, user, object id. Callers pass "sync"
        /// first, so ProcessType holds "sync" and ProcessName the entity, e.g. "Herd".
        /// </summary>
        public void SaveApiLog(string processType, string processName, bool result, string error, int codeError, int userId, string object_id)
        {
            using (var data = new DataAccess()) //Conexion a la base de datos local
            {
                var apilog = new ApiLog();
                apilog.ProcessType = processType;
                apilog.ProcessName = processName;
                // Stamps two seconds ahead of the write: a write at 10:00:00.500 stores
                // 10:00:02.500. A later update that sets DateAt to UtcNow brings it back to the
                // real time.
                apilog.DateAt = DateTime.UtcNow.AddSeconds(2);  // Entiendo que el problema de la excepción de realizar la modificación en un elemento que no existe, es debida a que siempre la fecha es la misma
                // me dejo de andar cuando me faltaban milisegundos, entonces al aumentarle unso segundos no entraria en este error. (O espero que si, vamos a ver si con esto se resoleventa los problemas)
                apilog.Result = result;
                apilog.Error = error;
                apilog.CodeError = codeError;
                apilog.user_id = userId;
                apilog.object_id = object_id;

                data.InsertApiLog(apilog);
            }
        }

        /// <summary>
        /// Writes the log back as given; callers decide whether DateAt changes first.
        /// </summary>
        public void UpdateApilog(ApiLog apiLog)
        {
            using (var data = new DataAccess()) //Conexion a la base de datos local
            {
                data.UpdateApiLog(apiLog);
            }
        }
    }
}
