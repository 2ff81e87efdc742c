/*
 * Recipe model in which every property setter raises PropertyChanged with that property's name, so
 * bound views refresh on each assignment, even when the value is unchanged. Copy builds a new
 * instance from the current values.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace QuariDex
{
	public class Recipe : INotifyPropertyChanged
	{
		string _recipeName;
		string _preparationTime;
		string _cookTime;
		int _numberOfServings;
		bool _willMakeAgain;
		string _mealType;
		string _difficulty;
		string _ingredient;
		string _directions;
		string _imageName;
		bool _isRecommended;

		public string RecipeName
		{
			get
			{
				return _recipeName;
			}
			set
			{
				_recipeName = value;
				// The null check skips raising the event when no handler is subscribed. The event
				// name must match the property name for bindings to refresh.
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("RecipeName"));
			}
		}

		public string PreparationTime
		{
			get
			{
				return _preparationTime;
			}

			set
			{
				// Preparation and cook times are free text, not parsed durations.
				_preparationTime = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("PreparationTime"));
			}
		}

		/// <summary>
		/// Copies every property except ImageName, so the new recipe's ImageName stays null. The
		/// copy starts with no PropertyChanged subscribers. Strings are shared as references, and
		/// because strings are immutable, later edits to one recipe do not reach the other.
		/// </summary>
		internal Recipe Copy()
		{
			return new Recipe()
			{
				CookTime = this.CookTime,
				Difficulty = this.Difficulty,
				Directions = this.Directions,
				Ingredients = this.Ingredients,
				IsRecommended = this.IsRecommended,
				MealType = this.MealType,
				NumberOfServings = this.NumberOfServings,
				PreparationTime = this.PreparationTime,
				RecipeName = this.RecipeName,
				WillMakeAgain = this.WillMakeAgain
			};
		}

		public string CookTime
		{
			get
			{
				return _cookTime;
			}

			set
			{
				_cookTime = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("CookTime"));
			}
		}

		public int NumberOfServings
		{
			get
			{
				return _numberOfServings;
			}

			set
			{
				// Any int is accepted, including zero or negative values, because the setter does
				// no checking.
				_numberOfServings = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("NumberOfServings"));
			}
		}

		public bool WillMakeAgain
		{
			get
			{
				return _willMakeAgain;
			}

			set
			{
				_willMakeAgain = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("WillMakeAgain"));
			}
		}

		public string MealType
		{
			get
			{
				return _mealType;
			}

			set
			{
				_mealType = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("MealType"));
			}
		}

		public string Difficulty
		{
			get
			{
				return _difficulty;
			}

			set
			{
				_difficulty = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Difficulty"));
			}
		}

		/// <summary>
		/// Stored in _ingredient but announced under the name Ingredients.
		/// </summary>
		public string Ingredients
		{
			get
			{
				return _ingredient;
			}

			set
			{
				_ingredient = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Ingredients"));
			}
		}

		public string Directions
		{
			get
			{
				return _directions;
			}

			set
			{
				_directions = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Directions"));
			}
		}

		public string ImageName
		{
			get
			{
				return _imageName;
			}

			set
			{
				_imageName = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("ImageName"));
			}
		}

		public bool IsRecommended
		{
			get
			{
				return _isRecommended;
			}

			set
			{
				_isRecommended = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("IsRecommended"));
			}
		}

		/// <summary>
		/// Raised synchronously from each setter before the setter returns.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
	}
}
