using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Standard
{
    /// <summary>
    /// A print element that shows one ear's data (or both), chosen in its settings.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintElementEarsideViewModel : PrintElementViewModel
    {
        protected Earside m_earside = Earside.Both;

        /// <summary>False for an element that always shows both ears together</summary>
        protected bool m_canSwapEarsides = true;

        [JsonProperty]
        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (SetProperty(value, ref m_earside))
                {
                    OnEarsideChanged();
                }
            }
        }

        /// <summary>False where the element shows one ear only by its nature (ABLB, Stenger).</summary>
        public bool CanSwapEarsides => m_canSwapEarsides;

        public override Earside GroupSide => m_earside;

        protected virtual void OnEarsideChanged()
        {
        }

        protected override void CloneTo(PrintElementViewModel clone)
        {
            base.CloneTo(clone);
            if (clone is PrintElementEarsideViewModel earsideClone)
            {
                earsideClone.Earside = m_earside;
            }
        }
    }
}
