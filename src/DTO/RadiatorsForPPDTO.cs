namespace TELTAFEN.DTO
{
    class RadiatorsForPPDTO
    {
        public string roomType;
        public string dimensions;
        public RadiatorsForPPDTO() { }
        public RadiatorsForPPDTO(string roomType, string dimensions)
        {
            this.roomType = roomType;
            this.dimensions = dimensions;
        }

        public override bool Equals(object obj)
        {
            if (obj is RadiatorsForPPDTO item)
            {
                return this == item;
            }
            return false;
        }

        /// <summary>
        /// Equal when the room type and dimensions strings match exactly, ordinal and
        /// case-sensitive. Two null strings count as equal; a null instance equals only null.
        /// </summary>
        public static bool operator ==(RadiatorsForPPDTO left, RadiatorsForPPDTO right)
        {
            if (left is null || right is null) return left is null && right is null;
            return left.roomType == right.roomType && left.dimensions == right.dimensions;
        }

        public static bool operator !=(RadiatorsForPPDTO left, RadiatorsForPPDTO right)
        {
            return !(left == right);
        }
    }
}
