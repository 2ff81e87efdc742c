/*
 * Observable holder for a loading message that notifies bindings through SetProperty when Message
 * is set.
 */
namespace QuariDex
{
	public class Loading : ObservableObject
    {
        string message;
        public string Message
        {
            get { return message; }
            set
            {
                SetProperty(ref message, value);               
            }
        }                
	}
}
