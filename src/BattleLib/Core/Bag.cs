/*
 * Inventory of item stacks keyed by item id, plus money and a cap on distinct stacks. Add both
 * stores and withdraws, opening a stack only while a slot is free and dropping it once its
 * quantity falls to zero or below. Count and Add lock on the Items dictionary, and HasItem builds
 * on Count. Items must be assigned before any call, as nothing here creates it.
 */
using System.Collections.Generic;
using BattleLib.Core.Interface;

namespace BattleLib.Core
{


    [System.Serializable]
    public class Bag : IStorableObject
    {
        [System.Serializable]
        public class ItemInBag
        {
            public int Quantity { get; set; }
            public string ItemId { get; set; }
        }

        public string Id { get; set; }
        public Dictionary<string, ItemInBag> Items { get; set; }

        public uint Money { get; set; }
        public int MaxSlots { get; set; }






        /// <summary>
        /// An id already present always fits regardless of MaxSlots; a new id needs Count below
        /// MaxSlots. This check takes no lock.
        /// </summary>
        public bool HasSpaceFor(string ItemId)
        {
            if (Items.ContainsKey(ItemId))
                return true;
            if (Items.Count < MaxSlots)
                return true;
            return false;
        }

        /// <param name="itemId"></param>
        /// <param name="quantity">If take from bag, it is negative</param>
        /// <returns>Quantità impacchettata</returns>
        public int Add(string itemId, int quantity)
        {
            // The lock object is the current Items dictionary, so assigning a new dictionary to
            // Items changes what later calls lock on.
            lock (Items)
            {
                ItemInBag current;
                if (Items.TryGetValue(itemId, out current))
                {
                    // A negative quantity withdraws: 5 held plus -7 gives -2, so the stack is
                    // removed and 0 returned, with no report of the shortfall.
                    current.Quantity += quantity;
                    if (current.Quantity <= 0)
                    {
                        Items.Remove(itemId);
                        return 0;
                    }
                    // Returns the new total held, not the amount added: 3 held plus 2 returns 5.
                    return current.Quantity;
                }
                else if (quantity > 0)
                {
                    // It is a NEW item .. new slot must be introduced.
                    if (Items.Count < MaxSlots)
                    {
                        // A new id takes one slot; when Count already equals MaxSlots nothing is
                        // stored and 0 is returned.
                        Items.Add(itemId, new ItemInBag
                        {
                            ItemId = itemId,
                            Quantity = quantity
                        });
                        return quantity;
                    }
                    else
                        return 0; //Non ho spazio nella borsa
                }
                else
                {
                    // Quantity <= 0 But this is a new item for bag .. So oit can NOT be eliminated
                    return 0;
                }
            }
        }


        public int Count(string itemId)
        {
            lock (Items)
            {
                ItemInBag current;
                if (Items.TryGetValue(itemId, out current))
                    return current.Quantity;
                return 0;
            }
        }

        public bool HasItem(string itemId)
        {
            return Count(itemId) > 0;
        }
    }
}
