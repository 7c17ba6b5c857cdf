/*
 * Supplies the add-on's image data as plain strings. The four colour-named icon methods each
 * return their own long literal, while the arrow, undo, alert, refresh and bell methods and the
 * logo method each return one of four shared size-named constants. Every member here is static and
 * keeps no state, so callers can ask for an image at any time, any number of times, and always
 * receive the same text. The methods only hand the strings out and do nothing else with them; this
 * class is one partial piece of EvraLorTools, which derives from AddOnBase.
 */
#region Using declarations
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using NinjaTrader.Gui;
using NinjaTrader.NinjaScript;
using NinjaTrader.NinjaScript.AddOns;
#endregion

namespace NinjaTrader.NinjaScript.AddOns
{
    public partial class EvraLorTools : AddOnBase
    {
        // ── Icons ─────────────────────────────────────────────────────────────

        // 16×16 px icons encoded as Base64 BMP+Alpha.
        public static string IconBlue16()
        {
            // The returned value is the whole literal read as one string, with the pieces joined
            // by + in order; the line breaks between pieces are only layout. When editing, keep
            // every character in the same order and add nothing inside the quotes, since even a
            // stray space changes what callers receive.
            return "Qk04BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAIEAAASCwAAEgsAAAAAAAAAAAAA3sSwAN7EsADexLAA" +
                   "3sSwAODFsQDlybMA6sy2AOrNtgDqzbYA6sy2AOXJswDgxbEA3sSwAN7EsADexLAA3sSwAN7EsADexLAA3cOvAOXJswDmy7YA" +
                   "wrKlYJmQiaKQh3+skId/rJmQiaLCsqVg5su2AOXJswDdw68A3sSwAN7EsADexLAA3cOvAOnMtgDYwK8lk46Kv3yAgv+apKj/" +
                   "rba7/622u/+apKj/fICC/5SOir/XwK4l6Mu1AN3DrwDexLAA3sSwAObKtADTvq0neHl7846Tl/+ws7b/uqyk+sKyq/rCsqr6uqyk" +
                   "+rCztv+Mkpf/fHx889bAryfmybMA3sSwAODFsQDnzLYEkYyJx4mRlf/HwL76sIJq+sNfKPrRSgH60UsD+sNeKPqwgmr6xsC8" +
                   "+o6UmP+Uj4rH5cq2BODFsQDlybMAwbGlYXt/gf+xtLb+sINq+udXCvr2UQD6+aBy+vqhc/r3VAD651cJ+rCCavqytbb+foKD" +
                   "/8KxpmHlybMA6s22AJiPiKKWoKb/uqyk+8NeJ/r4XAj661UG+vOigPr1sJL66lMD+vhcCfrDXif6uauj+5qjqP+ZkYmi6sy1" +
                   "AOrNtgCPhn6uqLO6/8K0rfrSUAv68V4Q+upRAPr2tpz6+Mq3+ulGAPrxXw/60lEM+sK0rPqttrv/kId/rurMtgDqzbYAj4Z+" +
                   "rqiyuv/CtKz60lEL+vFfEfrqTQD68Y5f+v3x8/rudDn68FMB+tJRC/rCtKz6rba7/5CHf67qzLYA6sy2AJiPiKKYoaf/u62k" +
                   "+8NcJfr3Wgf674NR+uxoK/r1s5f6/fTz+vheD/rCVx76u6yj+5ykqP+YkImi6sy1AOXJswDAsKVhg4SF/7a4uP6vgGb65UoA" +
                   "+v+ngfr/8O/6/tC/+v/ez/rnWQ36rnth+ra4uP6DhYX/wLClYeXJswDgxbEA5cq2BJSPiseOlJj/x8G9+rB9YvrDXyn62Y1n" +
                   "+tuZePrEZzn6r3xi+sfAvfqOlJj/lI6Kx+XKtgTgxbEA3sSwAObJswDXwK8neHp684qRlv+xtrj/uaie+r+gj/rAoZL6uaKV" +
                   "+rG1t/+KkZb/eHp689fAryfmybMA3sSwAN7EsADdw68A6cy1ANO+rSWRjYm/fYGC/5qkqP+ttrv/rbW6/5qkqP99gYL/kY2J" +
                   "v9O+rSXpzLUA3cOvAN7EsADexLAA3sSwAN3DrwDmyrMA58u2AMKypWCZkImikId/rJCHf6yZkImiwrKlYOfLtgDmyrMA3cOv" +
                   "AN7EsADexLAA3sSwAN7EsADexLAA3sSwAODFsQDlybMA6sy2AOrNtgDqzbYA6sy2AOXJswDgxbEA3sSwAN7EsADexLAA3sSw" +
                   "AAAA";
        }

        /// <summary>
        /// Same shape as the blue icon: no arguments, no state, and the same string on every call,
        /// so callers tell the colours apart only by which method they call.
        /// </summary>
        public static string IconGreen16()
        {
            // The opening piece here matches the opening piece of the blue, orange and red
            // strings, and the strings differ only further on. Code that compares icon strings
            // must therefore compare them in full, because a prefix check would treat all four as
            // equal.
            return "Qk04BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAIEAAASCwAAEgsAAAAAAAAAAAAA3sSwAN7EsADexLAA" +
                   "3sSwAODFsQDlybMA6sy2AOrNtgDqzbYA6sy2AOXJswDgxbEA3sSwAN7EsADexLAA3sSwAN7EsADexLAA3cOvAOXJswDmy7YA" +
                   "wrKlYJmQiaKQh3+skId/rJmQiaLCsqVg5su2AOXJswDdw68A3sSwAN7EsADexLAA3cOvAOjLtQDWwK8lkYyJv3p7fP+bnJ//" +
                   "trK2/7eyt/+fnaD/e3x8/5GMib/XwK8l6cy1AN3DrwDexLAA3sSwAObJswDWwK8nfHt784eLjf/Px8v/2NDU+rvCv/q2wLv6" +
                   "zM3M+tDIzf+Ki4//e3t789bAryfmybMA3sSwAODFsQDlyrYElY+Kx4qNjv/l2+D6usG++lukgPoDhEb6AIE/+i+aZ/qZuqr6" +
                   "5dvf+oqLj/+RjYnH5su2BODFsQDlybMAwLGlYXl6fP/Px8v+v8TB+jmlcPoAkUb6bcOa+lG2hvoAjUH6HZ1g+p+7rfrRyM3+" +
                   "eHp7/8GxpWHlybMA6s22AJiPiKKWmJz/2M/U+2KnhfoAjD36SrB/+sjn2Pqh1736B5FM+gCTSfpJoXb61NDS+5iZnf+Yj4ii" +
                   "6s22AOrNtgCPhn+us7C0/7nBvvoIh0v6Fptb+qjZwvoxpWz6fcai+me8lPoAiz/6F45U+rvCv/qxr7X/j4Z/rurNtgDqzLYA" +
                   "kId/rraytv+5wb76CIdK+iWkZ/p0wpz6AIxF+jOmb/qh1r36HZ9h+g+KT/q7wr76trG2/5CHf67qzLYA6sy1AJmQiaKcm5//" +
                   "18/S+2mmifoDlU/6AI5H+hOYWPoAkEr6ZbyS+nXIofo5mmv608/R+52cn/+ZkImi6sy1AOXJswDCsqZhent8/8zHy/6/wMD6" +
                   "P6Nz+gCUS/oIl1L6CZZT+gGVTvo7qnX6m7qr+tDIzf56e3z/wrKmYeXJswDgxbEA5su2BJKOiceLjo//5t3g+ri/u/pjpYX6" +
                   "J5Nf+hCMUPo8nG76kral+ubc3/qOj5D/ko6Jx+bLtgTgxbEA3sSwAOXJswDXwa8nfnx884iMjf/Ox8v/29HW+sLFw/q5wr36" +
                   "0s/Q+tHJzf+LjI//fXx789fBryflybMA3sSwAN7EsADdw68A6cy1ANS+ryWJhoa/d3l7/5eZnP+wrrP/sq+1/5qZnv94eXv/" +
                   "iIaGv9S+ryXpzLUA3cOvAN7EsADexLAA3sSwAN3DrwDlybMA5Mm1AMGxpWCYj4iij4Z/rI+Gf6yYj4iiwbGlYOTJtQDlybMA" +
                   "3cOvAN7EsADexLAA3sSwAN7EsADexLAA3sSwAOHGsQDmybMA6sy2AOrNtgDqzbYA6sy2AObJswDhxrEA3sSwAN7EsADexLAA" +
                   "3sSwAAAA";
        }

        // 16×16 px icons encoded as Base64 BMP+Alpha.
        public static string IconOrange16()
        {
            // Built the same way as the other colour icons, with only the later pieces differing,
            // so replacing this icon means replacing the whole concatenated literal rather than
            // patching one piece.
            return "Qk04BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAIEAAASCwAAEgsAAAAAAAAAAAAA3sSwAN7EsADexLAA" +
                   "3sSwAOHGsQDnyrQA6822AOvNtgDrzbYA6822AOfKtADhxrEA3sSwAN7EsADexLAA3sSwAN7EsADexLAA3cOvAObJswDhyLUA" +
                   "tamgYJOMiKKOhoGsjoaBrJOMiKK1qaBg4ci1AObJswDdw68A3sSwAN7EsADexLAA3cOvAOvOuADPu6slgIGCv3d6fv+Zmp7/" +
                   "ra2w/62tsP+Zmp7/d3p+/4CBgr/Pu6sl6864AN3DrwDexLAA3sSwAObKswDQvKwnd3p8846Nkv+vsLf/n623+qm1vfqps7z6" +
                   "n6u1+q+0uP+Nj5T/eHl889C8rCfmybIA3sSwAOHGsQDiybUEiYaGx5GSlf+2w8v6cpOl+kJznfoYgsD6FIvF+jB6qvpwg5/6" +
                   "u7zE+pCTlv+IhYXH48m1BOHGsQDnyrMAtKigYYCAgv+3rrX+YK64+gjV5foK3PH6Bn2Y+gaGn/oF2vr6B83l+l6vt/qxqbP+" +
                   "enyA/7eqoWHnyrMA6822AJOLiKKam57/o6ez+zeOrvoA7/36AP//+gCzsPoAs7P6Af//+gD///onmbj6oaGx+52doP+UjIei" +
                   "6822AOrNtgCOh4Gura2w/6i0vfoZcK/6B9fx+gD///oBn6P6AZeY+gD9/voH0e/6Gm+w+qe1vvqxsLL/kIiCrurNtgDqzbYA" +
                   "joeBrq2tsP+ptb36GHKx+gvD6foD///6AURG+gBMTPoB///6ELXj+hhzsvqntb76sbCy/5CIgq7qzbYA6822AJOLiKKam57/" +
                   "n6+5+0N5n/ofisv6BPX/+gFmafoCbW/6Bvz/+hiQ0/o0e6j6na23+5ydoP+UjIei6822AOfKswC0qKBhgICC/7K4vP52kaD6" +
                   "NHqu+hmi1voA3uj6AOTs+g+t4vodgr/6bZGk+q6zuP56fID/tqqhYefKswDhxrEA4sm1BImHhseNkJT/tsHI+naUovpKcZb6" +
                   "FpjD+guizfo0dab6bZGl+rjBxvqLjpP/hoSEx+PJtgThxrEA3sSwAObKswDQvKwndHZ6846QlP+utbv/nrC5+qysuPqsqrj6" +
                   "nq63+q+0uP+Oj5T/cnZ58866qyfnyrMA3sSwAN7EsADdw68A6s23ANC8rCWKh4a/eXt//5eZnv+trbD/ra2w/5manv92eX7/" +
                   "hoWFv9K9rSXrzrcA3cOvAN7EsADexLAA3sSwAN3DrwDmybMA4sm1ALWpoGCTjIiijoaBrI6GgayTjIiitamgYOLJtQDmybMA" +
                   "3cOvAN7EsADexLAA3sSwAN7EsADexLAA3sSwAOHGsQDnyrQA6822AOvNtgDrzbYA6822AOfKtADhxrEA3sSwAN7EsADexLAA" +
                   "3sSwAAAA";
        }

        // 16×16 px icons encoded as Base64 BMP+Alpha.
        public static string IconRed16()
        {
            // The red icon's literal also shares its first piece with the other three colours. Its
            // remaining pieces are its own, so callers get a string different from blue, green and
            // orange.
            return "Qk04BAAAAAAAADYAAAAoAAAAEAAAABAAAAABACAAAAAAAAIEAAASCwAAEgsAAAAAAAAAAAAA3sSwAN7EsADexLAA" +
                   "2cGuANLBtgCVkJAAfHl6AHl2dwB5dncAfHl6AJeSkADSwbYA2cGuAN7EsADexLAA3sSwAN7EsADexLAA2MKxAJCLiQBubnEA" +
                   "jYuMALGwsgDAwMIAwMDCALGwsgCGhokAbW1wAJCLiQDYwrEA3sSwAN7EsADexLAA2MKxAJiVlgBxcXUAs7GzANbT0ADV1M0A" +
                   "zM3CAMzNwgDX18wA2NfTALOxswBxcXUAmJWWANjCsQDexLAA3cWyAI+KiABwcHQAx8fIAN/d1QChp7IAUlqsABscogAfHKUA" +
                   "KCiyAGt6sADY4NIAy8jIAHBwdACOiYcA3cWyANPCtgBsbW8AsbCzAN/f1ACJk7AAHCSzABYWwAAQEMMAERDDAA0LwQAMEbUA" +
                   "WG2oANjc0gCysrQAbG1vANPCtgCUj44AhoaKANTT0wCoqrQAKDOxABEPwAAWFb0AFxa9ABcWvQAYF70AFxTBABAWswB6ja0A" +
                   "19bTAIaGigCWkY8AeXd5ALCwsgDU1M0AWF6uABcWwAAXFr4AHBu+ACIgwAAhIMAAHBu+ABkXvgAQEMAANUKrANfWzQCwsLIA" +
                   "e3h6AHd0dQDAwMMAzMzDABkaogAAAL0AX17RAN7e9QDR0fIA0NDyAN7f9gBfX9EAAQG9AB4dpADMzMMAwMDDAHl2dwB3dHUA" +
                   "wMDDAMzMwwAaGqIAAAG9AF9f0QDf4PYAz8/yAMzM8QDc3PUAX17RAAEBvQAeHaQAzMzDAMDAwwB5dncAeXd5ALCwsgDU1M0A" +
                   "WV2vABYVwQAXFr4AGxq+ACAfwAAgH8AAHBu+ABkXvgAQEcAANUKrANfWzQCwsLIAe3h6AJSPjgCGhooA1NPTAKeptQAnMrIA" +
                   "Eg7AABYUvQAXFr0AFxa9ABgWvQAWE8EAEBazAHqNrQDX1tMAhoaKAJaRjwDTwrYAbG1vALCwswDf39QAi5WwAB0nsgAWF78A" +
                   "ERHCABEPwwAPD8AADRO0AFhsqQDY3NIAsrG0AGxtbwDTwrYA3cWyAI6JhwBwcHQAx8fIAN7b1gClrrAAXnOoACAlnwAdG6QA" +
                   "MjqsAHOGrQDW3NIAy8jIAHBwdACPiogA3cWyAN7EsADYwrEAmJWWAHFxdQCxsLMA1dTTANTTzQDMzMMAzM3CANfWzADY19MA" +
                   "s7GzAHFxdQCYlZYA2MKxAN7EsADexLAA3sSwANjCsQCQi4kAbW1wAIaGiQCxsLIAwMDCAMDAwgCxsLIAhoaJAG1tcACQi4kA" +
                   "2MKxAN7EsADexLAA3sSwAN7EsADexLAA2cGuANLBtgCXkpAAfHl6AHl2dwB5dncAfHl6AJeSkADSwbYA2cGuAN7EsADexLAA" +
                   "3sSwAAAA";
        }

        // Blank placeholders (transparent PNG) of the size each name gives, for art the first commit lacks.
        private const string Blank_16x16 = "iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAEklEQVR42mNgGAWjYBSMAggAAAQQAAGvRYgsAAAAAElFTkSuQmCC";
        /// <summary>
        /// Returned by three methods below (refresh, alert and no-alert), so those calls yield
        /// identical strings until one of them is given its own value.
        /// </summary>
        private const string Blank_24x24 = "iVBORw0KGgoAAAANSUhEUgAAABgAAAAYCAYAAADgdz34AAAAGElEQVR42u3BAQ0AAADCoPdP7ewBFAAANwkYAAEY02pdAAAAAElFTkSuQmCC";
        /// <summary>
        /// Both bell frame methods return this same constant, so alternating between frame1 and
        /// frame2 produces no difference in the returned value.
        /// </summary>
        private const string Blank_70x50 = "iVBORw0KGgoAAAANSUhEUgAAAEYAAAAyCAYAAADhna1TAAAAJElEQVR42u3BMQEAAADCoPVPbQwfoAAAAAAAAAAAAAAAAADgYTbiAAFanf4RAAAAAElFTkSuQmCC";
        /// <summary>
        /// Unlike the three private blanks, this one is internal, so other code in the same
        /// assembly can read it directly as well as through the logo method. Changing its value
        /// therefore affects those direct readers too, not only the logo.
        /// </summary>
        internal const string Blank_120x100 = "iVBORw0KGgoAAAANSUhEUgAAAHgAAABkCAYAAABNcPQyAAAARUlEQVR42u3BMQEAAADCoPVPbQsvoAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAADga7vkAAHV7BHiAAAAAElFTkSuQmCC";

        /// <summary>
        /// Giving one of these images distinct data means changing only its own method body;
        /// callers reach the image by method name and need no change. Editing the shared constant
        /// instead would change all three 24-size methods together.
        /// </summary>
        public static string IconRefresh24() { return Blank_24x24; }
        /// <summary>
        /// Alert and no-alert currently return exactly the same string, so any caller that picks
        /// between them based on state receives the same value either way.
        /// </summary>
        public static string IconAlert24() { return Blank_24x24; }
        public static string IconNoAlert24() { return Blank_24x24; }
        /// <summary>
        /// The enabled and disabled down arrows share Blank_16x16 with the up arrow and undo, so
        /// all four of these methods return equal strings.
        /// </summary>
        public static string ArrowDown16() { return Blank_16x16; }
        public static string ArrowDownDisabled16() { return Blank_16x16; }
        public static string ArrowUp16() { return Blank_16x16; }
        public static string Undo16() { return Blank_16x16; }
        /// <summary>
        /// Both frames read Blank_70x50 while their names say 50x70; the string returned depends
        /// only on that constant, not on the method name.
        /// </summary>
        public static string Bell50x70_frame1() { return Blank_70x50; }
        public static string Bell50x70_frame2() { return Blank_70x50; }

        // The account window's logo, shown at 120 x 100.
        public static string EvraLor_Logo_Image() { return Blank_120x100; }
    }
}
