/*
 * A list row that copies a title and value string from its data object into two bindable
 * properties whenever the data changes.
 */
using Binding;
using Binding.Base;
using Binding.Elements;

public class PostcombatListItem : BaseListElement
{
		public class Data : BaseListElementData
		{
				public string title;

				public string value;
		}

		public readonly StringProperty title = new StringProperty();

		public readonly StringProperty value = new StringProperty();

		protected override void OnDataChange(BaseListElementData newData)
		{
				base.OnDataChange(newData);
				Data data = newData as Data;
				// Data of any other type leaves the previous text in place.
				if (data != null)
				{
						title.value = data.title;
						value.value = data.value;
				}
		}
}
