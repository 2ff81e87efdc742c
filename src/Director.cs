/*
 * Holds a director's profile data. FirstName, LastName and Errors go through SetProperty, while
 * the other members are plain auto-properties. FullName is rebuilt from both names on every read.
 */
using System;

namespace QuariDex
{
    public class Director : ObservableObject
    {
        public string FirstName
        {
            get { return _firstName; }
            set { SetProperty(ref _firstName, value); }
        }
        public string LastName
        {
            get { return _lastName; }
            set { SetProperty(ref _lastName, value); }
        }
        public string Email { get; set; }
        public string Id { get; set; }
        public string Username { get; set; }
        public string Gender { get; set; }
        public string FullName => this.FirstName + " " + this.LastName;
        public int PrefLocationId { get; set; }
        public DateTime BirthDate { get; set; }

        /// <summary>
        /// Ids matched against Location.LocationId by the view models to decide which locations
        /// belong to this director.
        /// </summary>
        public int[] LocationIds { get; set; }
        public string Role { get; set; }
        public bool IsWeighInAvailable { get; set; }

        string _firstName;
        string _lastName;

        public DirectoErrors Errors
        {
            get { return _errors; }
            set { SetProperty(ref _errors, value); }
        }

        private DirectoErrors _errors;
    }
}
