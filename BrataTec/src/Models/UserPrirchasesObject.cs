/*
 * Plain data holder for one purchase: its title, user and purchase ids, and a time string.
 */
using Xamarin.Forms;
using SQLite;

namespace BrataTec.Models
{
    public class UserPrirchasesObject
    {
        public string Title;

        public string UserID;

        public string PurchaseId;

        public string unixtime;
    }
}
