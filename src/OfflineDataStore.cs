/*
 * Declares a store type with an empty constructor and no members.
 */
using SQLite;


namespace QuariDex
{
    public class OfflineDataStore
    {
        public OfflineDataStore()
        {
            
        }

        
    }
}
