/*
 * Holds one attribute name and its display text, as built by QueryAttributes, with no validation.
 */
namespace meltaza.Models
{
    public class AttributesModel
    {
        string key;
        string value;

        public string Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
            }
        }
        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
