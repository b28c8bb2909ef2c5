using Binding.Base;

namespace Binding.Elements
{
    // View of one ListProperty element; subclasses copy the data into their own properties in OnDataChange.
    public class BaseListElement : BehaviourBindingTarget
    {
        private BaseListElementData m_data;

        public BaseListElementData data
        {
            get { return m_data; }
        }

        public void SetData(BaseListElementData newData)
        {
            OnDataChange(newData);
        }

        // The element's button.
        public void OnClick()
        {
            if (m_data != null)
                m_data.Click();
        }

        protected virtual void OnDataChange(BaseListElementData newData)
        {
            m_data = newData;
        }
    }
}
