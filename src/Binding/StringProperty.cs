namespace Binding
{
    // A text value.
    public class StringProperty : Base.Property<string>
    {
        public StringProperty()
        {
        }

        public StringProperty(string startValue) : base(startValue)
        {
        }
    }
}
