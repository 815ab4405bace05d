namespace cs220J {
    //sequence number | random number
    internal sealed class Xjz {
        public byte[] M = null;
        public long T = 0;
        public int g = 0;
        public Xjz(byte[] value) {
            M = value;
        }
        public Xjz(byte[] value, long sequence) {
            M = value;
            T = sequence;
        }
    }
}
