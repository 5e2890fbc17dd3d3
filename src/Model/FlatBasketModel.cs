/*
 * Describes a flat by its type, number, section and floor type, and gives it an identity based
 * only on the number. Equals, GetHashCode and both operators look at Number alone, so two flats
 * with the same number but different sections count as equal. In JSON the floor type is written as
 * its enum name under the key FloorType.
 */
using Newtonsoft.Json;
using TELTAFEN.Enums;

namespace TELTAFEN.Model
{
    /// <summary>
	/// Data Model of a flat that holds baskets.
	/// </summary>
	internal class FlatBasketModel
    {
        #region Private Variables

        private string _flatType;
        private string _number;
        private string _section;
        private FloorType _floorType;

        #endregion

        #region Public Properties

        public string FlatType => _flatType;

        public string Number => _number;

        public string Section => _section;

        [JsonIgnore]
        public FloorType FloorType => _floorType;

        /// <summary>
        /// This private getter is picked up through the JsonProperty attribute, so FloorType
        /// serializes as text such as None rather than as a number.
        /// </summary>
        [JsonProperty("FloorType")]
        private string FloorTypeString => _floorType.ToString();

        #endregion
        #region Constructors

        public FlatBasketModel() {
            this._flatType = "";
            this._number = "";
            this._section = "";
            this._floorType = FloorType.None;
        }

        public FlatBasketModel(string flatType = "", string number = "", string section = "",
            FloorType floorType = FloorType.None)
        {
            _flatType = flatType;
            _number = number;
            _section = section;
            _floorType = floorType;
        }

        #endregion

        #region Set Methods

        public void SetFloorType(FloorType floorType)
        {
            _floorType = floorType;
        }

	    #endregion

	    #region Object's Methods

        public override bool Equals(object obj)
        {
            if (obj is FlatBasketModel flat)
            {
                return this == flat;
            }

            return false;
        }

	    /// <summary>
	    /// Hashes only the number, which matches the equality rule; a null number hashes to 0.
	    /// </summary>
	    public override int GetHashCode() => _number?.GetHashCode() ?? 0;

	    public override string ToString()
        {
            // A flat of type 2K, number 15 and section 3 with floor type None prints as
            // 2K_15_3_None.
            return $"{_flatType}_{_number}_{_section}_{_floorType}";
        }

	    /// <summary>
	    /// Flats are equal when their Number strings match. Two nulls are equal, and so are null
	    /// and a flat whose Number is null.
	    /// </summary>
	    public static bool operator ==(FlatBasketModel left, FlatBasketModel right)
	    {
		    return (left?.Number == right?.Number);
		}

	    public static bool operator !=(FlatBasketModel left, FlatBasketModel right)
	    {
		    return !(left == right);
	    }

	    #endregion
    }
}
