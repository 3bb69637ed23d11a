/*
 * Splits a string into tokens at any of a set of delimiter characters. StrToken eats its string
 * from the front: each GetNext returns the text before the first delimiter, skips the whole run of
 * delimiters that follows, and records which delimiters surrounded the token. GetStringsByToken
 * calls GetNext until it returns null and collects the results.
 */
using System.IO.Ports;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace VelleZo
{
    public class BritetorFunc
    {
        /// <summary>
        /// カンマ区切りの文字列（kugiri）を取得する
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static List<string> GetStringsByToken(string str, string tok)
        {
            	//文字列区切り
		List<string> ret = new List<string>();
		// tok is a set of characters, any one of which splits the text; "a,,b" with "," gives [a,
		// b], ",a" gives ["", a], and "" gives an empty list.
		StrToken st = new StrToken(str);
		string ret_str = st.GetNext(tok);
		while( ret_str != null ){
			ret.Add( ret_str );
			ret_str = st.GetNext(tok);
		}
		return ret;
        }
    }

    public class StrToken
    {
        protected string m_str;
        public char UseChar;
        protected string pre;
        protected string next;
        protected string next_pre;

        public string PreStr
        {
            get { return pre; }
        }

        public string NextStr
        {
            get { return next; }
        }

        public StrToken(string str)
        {
            m_str = str;
            next_pre = "";
        }

        public string GetNext(string kugiri)
        {
            // UseChar and next end up holding the delimiter that ends this token, or '\0' and ""
            // when the rest of the string has none.
            UseChar = '\0';

            //利用文字列
            string ret;
            int hlen = m_str.Length;
            int len = kugiri.Length;
            int i;
            bool flag = false;

            //さきどりを取っておく用
            pre = next_pre;
            next = "";

            //区切り文字があるかどうか　無ければ終わり
            for (i = 0; i < hlen; i++)
            {
                for (int j = 0; j < len; j++)
                {
                    if (m_str[i] == kugiri[j])
                    {
                        //文字が見つかった
                        flag = true;
                        next = "" + kugiri[j];
                        UseChar = kugiri[j];
                        break;
                    }
                }
                if (flag == true)
                    break;
            }

            if (flag == true)
            {
                // A leading delimiter produces one empty token, and then the whole delimiter run
                // is skipped.
                if (i == 0)
                {
                    ret = "";
                    m_str = SetNextString(m_str, kugiri);
                }
                else
                {
                    ret = m_str.Substring(0, i);
                    string next_string = m_str.Substring(i, hlen - i);
                    m_str = SetNextString(next_string, kugiri);
                }
            }
            else
            {
                // Once m_str is empty, every further call returns null; a final text with no
                // delimiter is returned once, then cleared.
                if (m_str == "")
                    ret = null;
                else
                {
                    ret = m_str;
                    m_str = "";
                }
            }
            return ret;
        }

        protected string SetNextString(string str, string kugiri)
        {
            int hlen = str.Length;
            int len = kugiri.Length;
            int i;

            // next_pre is overwritten for each skipped delimiter, so it keeps the last one in the
            // run; in ";,x" it ends as ",".
            next_pre = "";

            //区切り文字が無くなるまで文字列を切る
            for (i = 0; i < hlen; i++)
            {
                bool flag = false;
                for (int j = 0; j < len; j++)
                {
                    if (str[i] == kugiri[j])
                    {
                        flag = true;
                        next_pre = "" + kugiri[j];
                        break;
                    }
                }
                if (flag == false)
                    break;
            }
            // When the string is all delimiters, i reaches hlen and an empty string comes back.
            return str.Substring(i, hlen - i);
        }
    }

    public class SpecialChara
    {
        public SpecialChara() { }

        /// <summary>
        /// Holds the full-width apostrophe, not the ASCII one.
        /// </summary>
        public static char SingleQuote = '＇';
    }
}
