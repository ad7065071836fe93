/*
 * Describes one numbered key container on a card, linked to its owning CardInfo and, when one
 * exists, to the KeyInfo stored in it. The container number is fixed at construction, and the
 * other values are filled in later from inside the assembly.
 */
using System;

namespace Welmeno.CardManager.Card.Info
{
    /// <summary>
    /// Infos about key container on card.
    /// </summary>
    public class KeyContainerInfo
    {
        internal KeyContainerInfo(CardInfo cardInfo, int number)
        {
            // The owning card is required, and a null card throws ArgumentNullException.
            if (cardInfo == null)
            {
                throw new ArgumentNullException("cardInfo");
            }

            Card = cardInfo;
            Number = number;
        }

        public string Algorithm { get; internal set; }
        public uint Length { get; internal set; }
        public KeyContainerFlags Flags { get; internal set; }
        public KeyInfo AssociatedKey { get; internal set; }

        internal CardInfo Card { get; private set; }
        internal int Number { get; private set; }
        internal string Name { get; set; }

        public override string ToString()
        {
            string result;

            // The key name is shown only when a key is linked. With Number 2, Algorithm "RSA" and
            // Length 2048, the result is "#2 RSA 2048", and a linked key named "k1" gives "#2 RSA
            // 2048 - k1". A null Algorithm prints as nothing.
            if (AssociatedKey != null)
            {
                result = string.Format("#{0} {1} {2} - {3}",
                    Number, Algorithm, Length, AssociatedKey.Name);
            }
            else
            {
                result = string.Format("#{0} {1} {2}", Number, Algorithm, Length);
            }

            return result;
        }
    }
}
