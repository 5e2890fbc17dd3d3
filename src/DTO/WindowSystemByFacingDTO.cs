/*
 * Pairs a window system with its facing direction, kept as a CustomXYZ that compares by value.
 */
using TELTAFEN.Model;

namespace TELTAFEN.DTO
{
    class WindowSystemByFacingDTO
    {
        public WindowSystem WindowSytem { get; set; }
        public CustomXYZ Facing { get; set; }
        public WindowSystemByFacingDTO()
        {

        }
    }
}
