using System;
using System.Drawing;
using System.Globalization;
namespace Garnotix.Common
{
    public struct SizeD2 : IEquatable<SizeD2>
    {
        /// <summary>
        /// Both components are 0.0, because this is the default value of the struct.
        /// </summary>
        public static readonly SizeD2 Zero = default(SizeD2);

        private double m_w;
        private double m_h;
        /// <summary>指定したサイズと同じサイズの新しいインスタンスを初期化します。</summary>
        /// <param name="size">Size をコピーして新しいサイズを作ります。</param>
        public SizeD2(Size size)
        {
            // Integer size components convert to double exactly.
            m_h = size.Height;
            m_w = size.Width;
        }
        /// <summary>指定したサイズと同じサイズの新しいインスタンスを初期化します。</summary>
        /// <param name="size">PointD2 をコピーして新しいサイズを作ります。</param>
        public SizeD2(PointD2 size)
        {
            m_h = size.Y;
            m_w = size.X;
        }
        /// <summary>指定したサイズと同じサイズの新しいインスタンスを初期化します。</summary>
        /// <param name="size">SizeD2 をコピーして新しいサイズを作ります。</param>
        public SizeD2(SizeD2 size)
        {
            m_w = size.Width;
            m_h = size.Height;
        }
        /// <summary>指定した値を使用して、SizeD2 構造体の新しいインスタンスを初期化します。</summary>
        /// <param name="width">
        ///   新しい SizeD2 の幅を表す値。
        /// </param>
        /// <param name="height">
        ///   新しい SizeD2 の高さを表す値。
        /// </param>
        public SizeD2(int width, int height)
        {
            m_w = width;
            m_h = height;
        }
        /// <summary>このサイズの幅を指定する値を取得または設定します。</summary>
        /// <returns>
        ///   この Size の幅を指定する値。
        /// </returns>
        public double Width
        {
            get
            {
                return m_w;
            }
            set
            {
                m_w = value;
            }
        }
        /// <summary>このサイズの高さを指定する値を取得または設定します。</summary>
        /// <returns>
        ///   この Size の高さを指定する値。
        /// </returns>
        public double Height
        {
            get
            {
                return m_h;
            }
            set
            {
                m_h = value;
            }
        }
        /// <summary>このサイズが空かどうかを示す値を取得します。</summary>
        /// <returns>
        ///   SizeD2 の幅と高さがともに 0 の場合は true。それ以外の場合は、false。
        /// </returns>
        public bool IsZero
        {
            get
            {
                // Exact comparison: -0.0 counts as zero, but a size holding NaN never does.
                return this == SizeD2.Zero;
            }
        }
        /// <summary>2 つの SizeD2 構造体が等しいかどうかをテストします。</summary>
        /// <returns>
        ///   left と right が等しい場合は true。それ以外の場合は、false。
        /// </returns>
        /// <param name="left">
        ///   テストする SizeD2 の左辺。
        /// </param>
        /// <param name="right">
        ///   テストする SizeD2 の右辺。
        /// </param>
        public static bool operator ==(SizeD2 left, SizeD2 right)
        {
            return left.Equals(right);
        }
        /// <summary>2 つの SizeD2 構造体が異なるかどうかをテストします。</summary>
        /// <returns>
        ///   left が right と異なる場合は true。それ以外の場合は、false。
        /// </returns>
        /// <param name="left">
        ///   テストする SizeD2 の左辺。
        /// </param>
        /// <param name="right">
        ///   テストする SizeD2 の右辺。
        /// </param>
        public static bool operator !=(SizeD2 left, SizeD2 right)
        {
            return !(left == right);
        }

        /// <summary>
        ///   SizeD2 は、この SizeD2 と同じ指定したオブジェクトであるかどうかを示す値を返します。
        /// </summary>
        /// <returns>
        ///   指定した Object が型 SizeD2 の場合であって、この SizeD2 の Width プロパティと Height プロパティが指定した Size オブジェクトの Width プロパティと Height プロパティと等しい場合は true。それ以外の場合は、false。
        /// </returns>
        public override bool Equals(Object obj)
        {
            // Any other boxed type, including System.Drawing.Size with the same numbers, gives
            // false.
            if (!(obj is SizeD2))
                return false;
            return Equals((SizeD2)obj);
        }

        /// <summary>この SizeD2 のハッシュ コードを返します。</summary>
        /// <returns>
        ///   構造体のハッシュ コード値を指定する 32 ビット符号付き整数を返します。
        /// </returns>
        public override int GetHashCode()
        {
            int hash1, hash2;
            //上位ワード
            hash1 = Width.GetHashCode();
            //下位ワード
            hash2 = (1.2345 * Height).GetHashCode();
            //下位ワードを1bit左に回転して上位ワードと XOR で結合
            hash2 = (hash2 << 1) | (hash2 < 0 ? 1 : 0);
            return hash1 ^ hash2;
        }

        /// <summary>この SizeD2 構造体の値を使用して、System.String を作成して返します。</summary>
        /// <returns>
        ///   このオブジェクトのネイティブ文字列表現を示す System.String。
        /// </returns>
        public override String ToString()
        {
            // Invariant culture keeps the decimal point as '.', giving "{Width=1.5, Height=2}"
            // under any thread culture.
            return this.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>この SizeD2 構造体の値を使用して、System.String を作成して返します。</summary>
        /// <returns>
        ///   このオブジェクトのネイティブ文字列表現を示す System.String。
        /// </returns>
        public String ToString(IFormatProvider provider)
        {
            return "{Width=" + this.Width.ToString(provider)
                + ", Height=" + this.Height.ToString(provider) + "}";
        }

        public bool Equals(SizeD2 other)
        {
            // Exact double comparison with no tolerance, so 0.1+0.2 and 0.3 differ. A NaN
            // component makes a size unequal even to itself.
            return Width == other.Width && Height == other.Height;
        }
    }
}
