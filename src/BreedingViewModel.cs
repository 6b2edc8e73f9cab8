/*
 * Collects four breeding lists for a user once, when the object is constructed. Each private
 * property getter opens its own `DataAccess` and queries on every read. The constructor copies
 * each result into a public field, so the fields hold a snapshot that does not refresh. The
 * lactation and service lists are queried by the user's `id`, while pending inseminations and
 * pregnancies use `idApp`.
 */
using System.Collections.Generic;

namespace SyreLin
{
	class BreedingViewModel : Breeding
	{
        User _currentUser;

		public List<Animal> animalsPendingInseminations = new List<Animal>();
		public List<Breeding> breedingsLactations = new List<Breeding>();
		public List<Breeding> breedingsPregnants = new List<Breeding>();
		public List<Breeding> breedingsServices = new List<Breeding>();
		public BreedingViewModel(User currentUser)
		{
            // This must come first, because each getter read below dereferences `_currentUser`.
            _currentUser = currentUser;
            animalsPendingInseminations = _animalsPendingInseminations;
			breedingsLactations = _breedingsLactations;
			breedingsPregnants = _breedingsPregnants;
			breedingsServices = _breedingsServices;
		}

		List<Animal> _animalsPendingInseminations
        {
			get
			{
                var animalList = new List<Animal>();
                using (DataAccess data = new DataAccess())
                {
                    var animals = data.BreedingsPendingInseminations(_currentUser.idApp);
                    foreach (var animal in animals)
                    {
                        // Only animals for which `pending_service_warning(0, 3000)` returns true
                        // are kept. The rest of the query result is dropped.
                        if(animal.pending_service_warning(0,3000))
                        {
                            animalList.Add(animal);
                        }
                    }
                    return animalList;
                }
            }
		}

		List<Breeding> _breedingsLactations
		{
			get
			{
                using (DataAccess data = new DataAccess())
                {
                    return data.getBreedingLactations(_currentUser.id);
                }
			}
		}

		List<Breeding> _breedingsPregnants
		{
			get
			{
                using (DataAccess data = new DataAccess())
                {
                    return data.getBreedingPregnants(_currentUser.idApp);
                }
			}
		}

		List<Breeding> _breedingsServices
		{
			get
			{
                using (DataAccess data = new DataAccess())
                {
                    return data.getBreedingServices(_currentUser.id);
                }
			}
		}
	}
}
