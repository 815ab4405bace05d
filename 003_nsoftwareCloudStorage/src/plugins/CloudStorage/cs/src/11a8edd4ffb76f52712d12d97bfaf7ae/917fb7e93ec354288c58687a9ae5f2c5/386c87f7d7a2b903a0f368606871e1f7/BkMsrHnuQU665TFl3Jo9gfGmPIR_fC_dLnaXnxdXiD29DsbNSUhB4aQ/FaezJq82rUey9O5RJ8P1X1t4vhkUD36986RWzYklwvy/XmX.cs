namespace cs220J {
    internal sealed class XmX {
        public long a = -1;
        public long ppu = -1;

        public XmX F = null;
        public XmX R = null;

        public XmX(long number) {
            a = number;
            ppu = number;
        }
        public XmX(long low, long high) {
            a = low;
            ppu = high;
        }
        public long W() {
            return ppu - a + 1;
        }
    }
}
