/*
 * Plain data holders: ProjectAttribute is one stored device value, matched by Sysname and by
 * ParameterForeign against parameter names, while ProjectAttributeItem carries only a device's
 * identity columns.
 */
namespace CYROTRO.Attributes.Classes
{
    public class ProjectAttribute
    {
        public string Sysname { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Value { get; set; }

        public string ParameterForeign { get; set; }

        public ProjectAttribute()
        {

        }
    }

    public class ProjectAttributeItem
    {
        public string Sysname { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }

        public ProjectAttributeItem()
        {

        }
    }
}
