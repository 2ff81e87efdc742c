/*
 * Paging, sorting and filter state for a list, turned into query strings that a separately
 * assigned LoadItemsCommand consumes. InitOptions resets the defaults and builds ApplyCommand.
 * ApplyCommand rebuilds SortQuery and SearchQuery from the sort choice, name fields, selected
 * location and selected challenge, returns to page 0, then runs LoadItemsCommand. The weigh-in
 * flag adds a WeekNoLastWeighed condition both to the default search and to every applied search.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
namespace QuariDex
{
	public class PageOptions : ObservableObject
	{
		int _SortByOptionsIndex;
		public PageOptions (bool forWeighInOnly)
		{
			// ForWeighInOnly must be set before InitOptions, which reads it to build the default
			// search.
			ForWeighInOnly = forWeighInOnly;
			All = false;
			InitOptions ();
		}

		public PageOptions ()
		{
			All = true;
			InitOptions ();
		}

		public void InitOptions ()
		{
			PageNumber = 0;
			ItemsPerPage = 10;
			IsDescending = true;
			TotalItems = 0;
			SortBy = "CreatedDate";
			SearchQuery = string.Empty;
			SortQuery = SortBy + " Descending";

			if (ForWeighInOnly) {
				SearchQuery = "WeekNoLastWeighed < Challenge.WeekNo";
			}

			List<string> tempOptions = new List<string> ();
			tempOptions.Add ("Date Registered");
			tempOptions.Add ("First Name");
			tempOptions.Add ("Last Name");
			SortByOptions = tempOptions;

			// Clauses are joined with AND. For example, FirstName Ann, location 4 and the weigh-in
			// flag yield User.FirstName.Equals("Ann") AND LocationId.Equals(4) AND
			// WeekNoLastWeighed < Challenge.WeekNo.
			ApplyCommand = new Command(() =>
				{
					PageNumber = 0;				

					SortQuery = SortBy;
					if(IsDescending) {
						SortQuery += " Descending";
					}
					else{
						SortQuery += " Ascending";
					}
					SearchQuery = "";
					if (!string.IsNullOrWhiteSpace(FirstName))
						SearchQuery = "User.FirstName.Equals(\"" + EscapeLiteral(FirstName) + "\")";
					if (!string.IsNullOrWhiteSpace(LastName))
					{
						if (!string.IsNullOrWhiteSpace(SearchQuery))
							SearchQuery += " AND ";
						SearchQuery += "User.LastName.Equals(\"" + EscapeLiteral(LastName) + "\")";
					}

					if(SelectedLocation != null)
					{
						if(!string.IsNullOrWhiteSpace(SearchQuery))
							SearchQuery += " AND ";
						SearchQuery += "LocationId.Equals(" + SelectedLocation.LocationId + ")";
					}

					if(SelectedChallenge != null)
					{
						if(!string.IsNullOrWhiteSpace(SearchQuery))
							SearchQuery += " AND ";
						SearchQuery += "ChallengeId.Equals(" + SelectedChallenge.Value + ")";
					}

					if (ForWeighInOnly)
					{
						if (!string.IsNullOrWhiteSpace(SearchQuery))
							SearchQuery += " AND ";
						SearchQuery += "WeekNoLastWeighed < Challenge.WeekNo";
					}

					// LoadItemsCommand has to be assigned before ApplyCommand runs.
					LoadItemsCommand.Execute(null);

				});			
		}

		/// <summary>
		/// Doubles each quote so that a name like a"b is embedded as a""b inside the quoted
		/// literal.
		/// </summary>
		static string EscapeLiteral(string value)
		{
			return value.Replace("\"", "\"\"");
		}

		public int PageNumber { get; set; }
		public int ItemsPerPage { get; set; }
		public string SearchQuery { get; set; }

		int _totalItems;
		/// <summary>
		/// TotalItems notifies bindings; PageNumber and the query strings do not.
		/// </summary>
		public int TotalItems {
			get
			{ return _totalItems;}
			set {
				SetProperty (ref _totalItems, value);}
		}

		public string SortQuery { get; set; }
		public string SortBy { get; set; }
		public Command ApplyCommand { get; set; }
		public Command LoadItemsCommand { get; set; }
		public bool IsDescending { get; set; }
		public bool All { get; set; }

		public List<string> SortByOptions {get;set;}

		string _firstName;
		string _lastName;

		public string FirstName
		{
			get{return _firstName;} 
			set{SetProperty(ref _firstName, value);}	
		}

		public string LastName
		{
			get{return _lastName;}
			set{SetProperty(ref _lastName, value);}
		}

		public bool ForWeighInOnly {get;set;}

		int _selectedChallenge;
		public int SelectedChallengeIndex
		{
			get{ return _selectedChallenge;}
			set{
				SetProperty(ref _selectedChallenge, value);
			}
		}

		public DropDown SelectedChallenge {get;set;}

		public Location SelectedLocation {get;set;}

		public int SortByOptionsIndex
		{
			get{ return _SortByOptionsIndex;}
			set{
				// Indexes 0 to 2 map to sort fields; any other value is stored without changing
				// SortBy. The initial index 0 already matches the default CreatedDate.
				if(_SortByOptionsIndex != value)
				{
					switch (value)
					{
					case 0:
						SortBy = "CreatedDate";
						break;
					case 1:
						SortBy = "User.FirstName";
						break;
					case 2:
						SortBy = "User.LastName";
						break;
					}
					_SortByOptionsIndex = value;
				}

			}
		}
	}
}
