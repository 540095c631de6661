/*
 * Holds a public bindable collection of UserObject items, which starts empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;


namespace BrataTec.ViewModels
{
    class WhoVLViewModel
    {
		async void get_Data(List<UserObject> list)
		{
		}

		public  ObservableCollection<UserObject> lister = new ObservableCollection<UserObject>();
		
	}
}
