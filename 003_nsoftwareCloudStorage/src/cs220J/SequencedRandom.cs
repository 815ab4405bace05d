namespace cs220J {
    //sequence number | random number
    internal sealed class SequencedRandom {
        public byte[] Value = null;
        public long Sequence = 0;
        public int g = 0;
        public SequencedRandom(byte[] value) {
            Value = value;
        }
        public SequencedRandom(byte[] value, long sequence) {
            Value = value;
            Sequence = sequence;
        }
    }
}
