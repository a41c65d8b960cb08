/*
 * One selectable language: its display text, value, image URL and a resource name.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class LanguageBean
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public string ImgURL { get; set; }
        public string Resource { get; set; }
    }
}
