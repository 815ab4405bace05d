namespace cs220J {
    internal sealed class PacketNumberRange {
        public long Start = -1;
        public long End = -1;

        public PacketNumberRange Previous = null;
        public PacketNumberRange Next = null;

        public PacketNumberRange(long number) {
            Start = number;
            End = number;
        }
        public PacketNumberRange(long low, long high) {
            Start = low;
            End = high;
        }
        public long GetLength() {
            return End - Start + 1;
        }
    }
}
