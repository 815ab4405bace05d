/*
 * Tracks random byte values for a send side and a receive side as Xjz entries, each created with 8
 * random bytes. T(), X() and V() return the current send value, the current receive value, and the
 * receive value it replaced. p() inserts into the receive list before the first entry with a
 * larger sequence T, or at the end if there is none, so equal sequences keep arrival order.
 */
namespace cs220J {
    internal sealed class Xjq {
        private YtB m_send_list = new YtB();
        private YtB m_recv_list = new YtB();

        private Xjz m_send_rand = null;
        private Xjz m_recv_rand = null;
        private long m_counter = 0;
        private byte[] m_prev_recv_rand = XOh.v;
        public Xjq() {
            m_send_rand = NewRandom();
            m_recv_rand = NewRandom();
            m_send_list.Add(m_send_rand);
            m_recv_list.Add(m_recv_rand);
        }
        public byte[] T() {
            return m_send_rand.M;
        }
        public byte[] X() {
            return m_recv_rand.M;
        }
        public byte[] V() {
            return m_prev_recv_rand;
        }
        public void f(byte[] value) {
            if (XOq.T(value, m_recv_rand.M)) return;
            m_prev_recv_rand = m_recv_rand.M;
            // The existing Xjz is changed in place, so the first entry of m_recv_list changes with
            // it.
            m_recv_rand.M = value;
        }

        public void p(byte[] value, long sequence) {
            for (int i = 0; i < m_recv_list.Count; i++) {
                var entry = (Xjz)m_recv_list[i];
                if (entry.T > sequence) {
                    m_recv_list.M(new Xjz(value, sequence), i);
                    return;
                }
            }
            m_recv_list.Add(new Xjz(value, sequence));
        }

        private Xjz NewRandom() {
            return new Xjz(Xtn.Y(8));
        }

    }
}
