/*
 * Encodes and decodes the transport parameters named in ToString. i() writes them as id-tagged
 * entries, and c() reads such a buffer back into the same fields, skipping any id it does not
 * know. Integer fields go through Xmw.c with their id, and byte fields are written as an id, a
 * length and the bytes. c() first resets most integer fields, so a missing parameter reads as that
 * reset value, while the byte fields, C, E and pps keep their previous values.
 */
namespace cs220J {
    internal sealed class XjF {
        public byte[] i() {
            Xmw writer = new Xmw();
            // The buffer starts with a reserved id of the form 31*N + 27 that has a random length
            // and body; c() passes over such ids through its default branch.
            var reservedId = 27 + 31 * XFF.b(100);
            var reservedLength = XFF.b(16);
            writer.l(reservedId);
            writer.l(reservedLength);
            writer.W(Xtn.Y(reservedLength)); // fill data by random bytes
            writer.c(0x05, J);
            writer.c(0x06, g);
            writer.c(0x07, w);
            writer.c(0x04, B);
            writer.c(0x08, u);
            writer.c(0x09, d);
            writer.c(0x01, f);
            writer.c(0x03, X);
            // These two are left out when they equal 25 and 3, so a reader that sees neither keeps
            // its own setting, as c() does.
            if (E != 25) writer.c(0x0b, E);
            if (C != 3) writer.c(0x0a, C);
            // This is a flag parameter made of the id and a zero length with no body; c() rejects
            // any other length.
            if (pps) {
                writer.l(0x0c);
                writer.l(0);
            }
            // A token of any other length, including an empty one, is left out.
            if (ppr.Length == 16) {  // Stateless_Reset_Token is defined as 128 bits, or 16 bytes
                writer.l(0x02);
                writer.l(0x10);
                writer.W(ppr);
            }
            // An empty connection id is left out entirely.
            if (v.Length > 0) {
                writer.l(0x00);
                writer.b(v);
            }
            writer.c(0x0e, p);
            if (t.Length > 0) {
                writer.l(0x0f);
                writer.b(t);
            }
            return writer.j();
        }
        public void c(byte[] encoded) {
            var data = new Xmw(encoded);
            f = 0;
            // X resets to 65527 here, not to its field default of 1252.
            X = 65527;
            B = 0;
            J = 0;
            g = 0;
            w = 0;
            u = 0;
            d = 0;
            p = 0;
            while (data.l() > 0) {
                // Each entry starts with its id: every known case reads its own body, and the
                // default branch skips a length and that many bytes.
                var id = (int)data.i();
                switch (id) {
                    case 0x00:
                        var idLength = (int)data.i();
                        v = data.MJ(idLength);
                        break;
                    case 0x01:
                        f = (int)data.W();
                        break;
                    case 0x02:
                        var tokenLength = (int)data.i();
                        ppr = data.MJ(tokenLength);
                        break;
                    case 0x03:
                        X = (int)data.W();
                        break;
                    case 0x04:
                        B = (int)data.W();
                        break;
                    case 0x05:
                        J = (int)data.W();
                        break;
                    case 0x06:
                        g = (int)data.W();
                        break;
                    case 0x07:
                        w = (int)data.W();
                        break;
                    case 0x08:
                        u = (int)data.W();
                        break;
                    case 0x09:
                        d = (int)data.W();
                        break;
                    case 0x0a:
                        C = (int)data.W();
                        break;
                    case 0x0b:
                        E = (int)data.W();
                        break;
                    case 0x0c:
                        if (data.i() != 0) {
                            throw new XOr(-1, "wrong length for disable_active_migration");
                        }
                        pps = true;
                        break;
                    case 0x0d:
                        // The address bytes are read past and discarded, and no field keeps them.
                        var addressLength = (int)data.i();
                        data.MJ(addressLength);
                        break;
                    case 0x0e:
                        p = (int)data.W();
                        break;
                    case 0x0f:
                        var sourceIdLength = (int)data.i();
                        t = data.MJ(sourceIdLength);
                        break;
                    default:
                        // ignore
                        var unknownLength = (int)data.i();
                        data.MJ(unknownLength);
                        break;
                }
            }

        }
        public override string ToString() =>
            "original_destination_connection_id(" + XFF.W(v) + ") " +
            "max_idle_timeout(" + f + ") " +
            "stateless_reset_token(" + XFF.W(ppr) + ") " +
            "max_udp_payload_size(" + X + ") " +
            "initial_max_data(" + B + ") " +
            "initial_max_stream_data_bidi_local(" + J + ") " +
            "initial_max_stream_data_bidi_remote(" + g + ") " +
            "initial_max_stream_data_uni(" + w + ") " +
            "initial_max_streams_bidi(" + u + ") " +
            "initial_max_streams_uni(" + d + ") " +
            "ack_delay_exponent(" + C + ") " +
            "max_ack_delay(" + E + ") " +
            "disable_active_migration(" + pps + ") " +
            "preferred_address(...) " +
            "active_connection_id_limit(" + p + ") " +
            "initial_source_connection_id(" + XFF.W(t) + ") " +
            "retry_source_connection_id(" + XFF.W(D) + ")"
        ;
        /// <summary>
        /// Each field's meaning follows its label in ToString; D is printed there but is neither
        /// written by i() nor read by c().
        /// </summary>
        public byte[] v = XOh.v;
        public int f = 30000;
        public byte[] ppr = XOh.v;
        public int X = 1252;
        public int B = 786432;
        public int J = 524288;
        public int g = 524288;
        public int w = 524288;
        public int u = 100;
        public int d = 100;
        public int C = 3;
        /// <summary>
        /// This starts at 26 rather than the 25 that i() leaves out, so by default it is written.
        /// </summary>
        public int E = 26;
        public bool pps = false;
        public int V = 0;
        public int p = 4;
        public byte[] t = XOh.v;
        public byte[] D = XOh.v;
    }
}
