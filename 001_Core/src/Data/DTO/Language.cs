/*
 * Immutable code-and-description pair; the constructor sets both get-only properties.
 */
namespace Core.Data.DTO
{
    public class Language
    {
        public string Code { get; }
        public string Description { get; }

        public Language(string code, string description)
        {
            this.Code = code;
            this.Description = description;
        }
    }
}
