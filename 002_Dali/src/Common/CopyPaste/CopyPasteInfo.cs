/*
 * Identifies a copied item by its Id plus a Type tag, such as Point or Controller.
 */
namespace Dali.Common.CopyPaste
{
    public class CopyPasteInfo
    {
        public const string TypePoint = "Point";
        public const string TypeController = "Controller";

        public string Type { get; set; }
        public string Id { get; set; }
    }
}
