/*
 * Describes one document entry. Download and Remove are strings rather than flags or actions, so
 * their meaning rests entirely on whoever fills them.
 */
namespace CalreRio.Portals.Data.DataTypes
{
    public class DocumentBean
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Extension { get; set; }
        public string Template { get; set; }
        public string Download { get; set; }
        public string Remove { get; set; }
    }
}
