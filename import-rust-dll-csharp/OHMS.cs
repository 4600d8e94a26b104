/*
 * Six labels whose order sets the data rows and the printed result.
 */
namespace import_rust_dll_csharp
{
    struct OHMS
    {
        public static string[] ohms = { "999", "167", "200", "250", "333", "500" };
    }
}
