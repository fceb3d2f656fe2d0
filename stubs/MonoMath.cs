// Replacement for Mono.Math.BigInteger (Mono.Security): hands on to System.Numerics.BigInteger, keeping Mono's
// byte order (big-endian, unsigned).
namespace Mono.Math
{
    public class BigInteger
    {
        private readonly System.Numerics.BigInteger value;

        private BigInteger(System.Numerics.BigInteger value) { this.value = value; }

        public BigInteger(byte[] data) : this(new System.Numerics.BigInteger(data, isUnsigned: true, isBigEndian: true)) { }

        /// <summary>
        /// A negative int is kept here; Mono's unsigned BigInteger throws for it.
        /// </summary>
        public static implicit operator BigInteger(int value) => new BigInteger(new System.Numerics.BigInteger(value));

        public BigInteger ModPow(BigInteger exp, BigInteger n) => new BigInteger(System.Numerics.BigInteger.ModPow(value, exp.value, n.value));

        public byte[] GetBytes() => value.ToByteArray(isUnsigned: true, isBigEndian: true);
    }
}
