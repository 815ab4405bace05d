/*
 * Holds six optional 32-bit values, with -1 meaning absent, and encodes them as a run of entries,
 * each a 16-bit id from 1 to 6 followed by its 32-bit value. Serialize writes, in id order, only
 * the fields that are not -1, marks the frame with SetFlags(4), and hands the bytes to the base
 * class. Deserialize reads entries until the payload runs out. Only the third and fourth values
 * have setters here. StreamId reads bit 1 of the base Type value, and SetReadyFlag sets it.
 */
using System;

namespace BlobStorage {
    internal sealed class StatusMessage : Http2Frame2 {
        /// <summary>
        /// -1 is the absent marker, so a real value of -1 can never be sent.
        /// </summary>
        private int firstValue = -1;
        private int secondValue = -1;
        private int thirdValue = -1;
        private int fourthValue = -1;
        private int fifthValue = -1;
        private int sixthValue = -1;

        // getters

        public int Type() {
            return firstValue;
        }

        public int GetSecondValue() {
            return secondValue;
        }

        public int GetThirdValue() {
            return thirdValue;
        }

        public int GetFourthValue() {
            return fourthValue;
        }

        public int GetFifthValue() {
            return fifthValue;
        }

        public int GetSixthValue() {
            return this.sixthValue;
        }

        // setters

        public void SetThirdValue(int value) {
            thirdValue = value;
        }

        public void SetFourthValue(int value) {
            fourthValue = value;
        }

        // flags

        public bool StreamId() {
            return (base.Type() & 1) == 1;
        }

        public void SetReadyFlag() {
            SetType(base.Type() | 1);
        }

        public override byte[] Serialize() {
            MessageBuffer buffer = new MessageBuffer();

            // Example: with only thirdValue set to 10, the payload is 6 bytes, holding the id 3
            // and then 10.
            if (!(firstValue == -1)) {
                buffer.WriteInt16(1);
                buffer.WriteInt32(firstValue);
            }

            if (!(secondValue == -1)) {
                buffer.WriteInt16(2);
                buffer.WriteInt32(secondValue);
            }

            if (!(thirdValue == -1)) {
                buffer.WriteInt16(3);
                buffer.WriteInt32(thirdValue);
            }

            if (!(fourthValue == -1)) {
                buffer.WriteInt16(4);
                buffer.WriteInt32(fourthValue);
            }

            if (!(fifthValue == -1)) {
                buffer.WriteInt16(5);
                buffer.WriteInt32(fifthValue);
            }

            if (!(this.sixthValue == -1)) {
                buffer.WriteInt16(6);
                buffer.WriteInt32(this.sixthValue);
            }

            SetFlags(4);
            SetPayload(buffer.ToArray());

            return base.Serialize();
        }

        public override void Deserialize(byte[] data) {
            base.Deserialize(data);

            MessageBuffer buffer = new MessageBuffer(Payload());

            // Fields whose ids do not appear keep their current values, because nothing is reset
            // first.
            while (buffer.Available() > 0) {
                int id = buffer.ReadInt16();

                switch (id) {
                    case 1: firstValue = buffer.ReadInt32(); break;
                    case 2: secondValue = buffer.ReadInt32(); break;
                    case 3: thirdValue = buffer.ReadInt32(); break;
                    case 4: fourthValue = buffer.ReadInt32(); break;
                    case 5: fifthValue = buffer.ReadInt32(); break;
                    case 6: this.sixthValue = buffer.ReadInt32(); break;
                    // An unknown id still has its 4-byte value consumed, so the next id is read
                    // from the right offset.
                    default: buffer.ReadInt32(); break;
                }
            }
        }
    }
}
