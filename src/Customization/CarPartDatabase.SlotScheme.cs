using System.Collections.Generic;

namespace Customization
{
    public static partial class CarPartDatabase
    {
        // The body parts mounted on a car, one per slot: mounting a part takes off every part that shares a slot
        // with it; mounting a slot's stock part takes off what is mounted there. Wheels are not part of it.
        public class SlotScheme
        {
            public readonly int carId;

            private readonly List<CarPart> m_mounted = new List<CarPart>();

            public SlotScheme(int carId, List<int> parts)
            {
                this.carId = carId;
                if (parts == null)
                {
                    return;
                }
                foreach (int id in parts)
                {
                    Equip(id, true);
                }
            }

            public void Equip(int partId, bool ignoreForceParts = false)
            {
                CarPart part = GetPartById(partId);
                if (part == null || part.type == WheelType || !part.FitsCar(carId))
                {
                    return;
                }
                m_mounted.RemoveAll(x => Overlaps(x, part));
                if (part.isDefault)
                {
                    return;
                }
                m_mounted.Add(part);
                if (ignoreForceParts || part.forceParts == null)
                {
                    return;
                }
                foreach (int forced in part.forceParts)
                {
                    if (forced != partId)
                    {
                        Equip(forced, true);
                    }
                }
            }

            // The mounted part of a slot, or its stock part.
            public CarPart GetMounted(string type)
            {
                foreach (CarPart part in m_mounted)
                {
                    if (part.type == type)
                    {
                        return part;
                    }
                }
                return GetDefaultPart(carId, type);
            }

            // A mounted part of another category covers this slot.
            public bool IsCoveredByOther(string type)
            {
                foreach (CarPart part in m_mounted)
                {
                    if (part.type != type && part.Covers(type))
                    {
                        return true;
                    }
                }
                return false;
            }

            // The mounted (non-stock) parts into `list`.
            public void ToPartList(List<int> list)
            {
                list.Clear();
                foreach (CarPart part in m_mounted)
                {
                    list.Add(part.id);
                }
            }

            private static bool Overlaps(CarPart mounted, CarPart part)
            {
                if (mounted.Covers(part.type))
                {
                    return true;
                }
                if (part.slots != null)
                {
                    foreach (string slot in part.slots)
                    {
                        if (mounted.Covers(slot))
                        {
                            return true;
                        }
                    }
                }
                return part.Covers(mounted.type);
            }
        }
    }
}
