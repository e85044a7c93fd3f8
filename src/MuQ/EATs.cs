/*
 * Decodes one byte into three AuthLayer entries, taking two bits for each. Bits 0–1 go to A, bits
 * 2–3 to B and bits 4–5 to C; bits 6 and 7 are not read. Each layer turns its Control and Feature
 * bits into an AuthAccess level.
 */
using System.Collections;
using System.Linq;

namespace MuQ
{
    public class AuthLayer
    {
        public bool Control;
        public bool Feature;
        public AuthAccess Access = AuthAccess.No;

        public AuthLayer(bool control, bool active)
        {
            Control = control;
            Feature = active;
            // Both flags give Full, only Control gives Control, only Feature gives Inject, and
            // neither gives No.
            Access = Control
                ? (Feature ? AuthAccess.Full : AuthAccess.Control)
                : (Feature ? AuthAccess.Inject : AuthAccess.No);
        }
    }

    public class AuthHelper
    {
        public AuthLayer A;
        public AuthLayer B;
        public AuthLayer C;
        private int code;

        /// <summary>
        /// The index wraps, so 4 returns layer B.
        /// </summary>
        public AuthLayer this[int index] => layers[index % 3];

        public AuthAccess[] GetAccesses => layers.Select(i => i.Access).ToArray();

        private AuthLayer[] layers = new AuthLayer[3];

        public AuthHelper(byte code)
        {
            this.code = code;
            // BitArray index 0 is the lowest bit: code 39 (00100111) gives A Full, B Control and C
            // Inject.
            var bits = new BitArray(new byte[] { code });
            for (int i = 0; i < 3; i++)
            {
                int bit = i * 2;
                layers[i] = new AuthLayer(bits[bit], bits[bit + 1]);
            }
            A = layers[0];
            B = layers[1];
            C = layers[2];
        }
    }
}
