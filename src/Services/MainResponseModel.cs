/*
 * Holds a success flag, an error message and up to three untyped content objects.
 */
namespace Galvalia.Services
{
    public class MainResponseModel
    {
        public bool IsSuccess { get; set; }
        public string ErrorMessage { get; set; }
        public object Content { get; set; }
        public object Content2 { get; set; }
        public object Content3 { get; set; }

    }
}
