/*
 * Holds a herd's detail record, loads it through DataAccess the first time it is read, and maps
 * alert values to one of two colors.
 */
using Xamarin.Forms;

namespace SyreLin
{
    public class HerdDetailViewModel : HerdDetail
    {
        public HerdDetailViewModel()
        {

        }

        int _herdIdValbetra;
        public HerdDetailViewModel(int herdIdValbetra)
        {
            this._herdIdValbetra = herdIdValbetra;
        }

        public HerdDetail HerdDetail
        {
            // The load runs on every read while the field is null. It uses the id passed to the
            // constructor, or 0 after the parameterless constructor.
            get { if (herdDetail == null)
                {
                    GetAlerts(_herdIdValbetra);
                }
                return herdDetail;
            }
            set
            {
                herdDetail = value;
            }
        }
        private HerdDetail herdDetail;

        public Color alert_color(string alert_value)
        {
            Color c = Color.FromHex("#84A225");
            // An alert of null, empty or "0" gets the second color; any other value, such as "3"
            // or " ", keeps the first.
            if (alert_value == null || alert_value == string.Empty || alert_value == "0")
            {
                c = Color.FromHex("#EC6608");
            }
            return c;
        }
        

        public void GetAlerts(int herdIdValbetra)
        {
            HerdDetail hd;
            // The DataAccess instance is disposed as soon as the lookup returns.
            using (DataAccess DA = new DataAccess())
            {
                hd = DA.GetHerdDetailValbetra(herdIdValbetra);
                herdDetail = hd;    
            }
        }

    }
}
