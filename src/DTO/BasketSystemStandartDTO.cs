/*
 * Value types that describe a heating basket by size and pair it with a window width. Equality,
 * the == operators and hash codes all compare field values, so equal instances hash alike and can
 * be used as dictionary keys or in distinct sets.
 */
namespace TELTAFEN.DTO
{
    class BasketDTO
    {

        public int length;
        public int height;
        public int depth;

        public BasketDTO()
        {
            length = 0;
            height = 0;
            depth = 0;
        }

        public BasketDTO(int length, int height, int depth)
        {
            this.length = length;
            this.height = height;
            this.depth = depth;
        }

        /// <summary>
        /// An array of any length other than three is replaced by zeros, so the basket becomes
        /// 0x0x0 instead of throwing on an index.
        /// </summary>
        public BasketDTO(int[] parameters)
        {
            if (parameters.Length != 3)
                parameters = new int[3];
            length = parameters[0];
            height = parameters[1];
            depth = parameters[2];
        }

        public override bool Equals(object obj)
        {
            if (obj is BasketDTO item)
                return this == item;
            return false;
        }

        /// <summary>
        /// The hash is built from the same three fields that == compares, which keeps it consistent
        /// with Equals.
        /// </summary>
        public override int GetHashCode() => (length, height, depth).GetHashCode();

        /// <summary>
        /// Equal only when length, height and depth all match; null equals only null.
        /// </summary>
        public static bool operator ==(BasketDTO left, BasketDTO right)
        {
            if (left is null || right is null) return left is null && right is null;
            return left.length == right.length &&
                left.height == right.height &&
                left.depth == right.depth;
        }

        public static bool operator !=(BasketDTO left, BasketDTO right) => !(left == right);

        public override string ToString()
        {
            // For example, length 600, height 400 and depth 200 give "600x400x200".
            return $"{length}x{height}x{depth}";
        }
    }

    class BasketSystemStandartDTO
    {
        public int windowWidth;
        public BasketDTO basket;

        public BasketSystemStandartDTO()
        {
            windowWidth = 0;
            basket = new BasketDTO();
        }

        public BasketSystemStandartDTO(int windowWidth)
        {
            this.windowWidth = windowWidth;
            basket = new BasketDTO();
        }

        /// <summary>
        /// The basket is stored as given, not copied, so later changes to it show through this
        /// object.
        /// </summary>
        public BasketSystemStandartDTO(int windowWidth, BasketDTO basket)
        {
            this.windowWidth = windowWidth;
            this.basket = basket;
        }

        public override bool Equals(object obj)
        {
            if (obj is BasketSystemStandartDTO item)
                return this == item;
            return false;
        }

        /// <summary>
        /// The basket's hash is value-based, so two standards with equal width and equal basket
        /// sizes hash the same.
        /// </summary>
        public override int GetHashCode() => (windowWidth, basket).GetHashCode();

        public static bool operator ==(BasketSystemStandartDTO left, BasketSystemStandartDTO right)
        {
            if (left is null || right is null) return left is null && right is null;
            // The basket comparison uses BasketDTO's ==, so a null basket equals only another null
            // basket.
            return left.windowWidth == right.windowWidth && left.basket == right.basket;
        }

        public static bool operator !=(BasketSystemStandartDTO left, BasketSystemStandartDTO right) => !(left == right);

        public override string ToString()
        {
            // For example, width 1200 with basket 600x400x200 gives "1200_600x400x200".
            return $"{windowWidth}_{basket}";
        }
    }
}
