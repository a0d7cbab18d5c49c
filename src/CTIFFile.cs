using System.IO;

namespace XIFF
{
    /// <summary>
    /// Opens or creates the file through the base stream, then writes the supplied directory at
    /// once; isHeaderOnly is passed to the base to pick header-only or header-plus-pixel writing.
    /// </summary>
    public class CTIFFile : CImageStreamTIFF
    {
        /// <summary>
        /// CTIFFileインスタンスを生成する。
        /// </summary>
        /// <param name="fileName">作成するファイルのパス。</param>
        /// <param name="openMode">作成モード。</param>
        /// <param name="ifd">ストリームファイルに書き出すIFD。nullの時は書き出さず作成する。</param>
        /// <param name="isHeaderOnly">True: ヘッダだけ変更する。False: ヘッダ+データを変更する。</param>
        //ピクセルデータが不要なIFDから使う時に指定するフラグを追加
        public CTIFFile(string fileName, FileMode openMode, ImageFileDirectory ifd, bool isHeaderOnly)
            : base(fileName, openMode, isHeaderOnly)
        {
            // A null directory leaves the file created or opened with nothing added.
            if (ifd != null)
            {
                //ファイルにIFD情報を書き出す。
                AddIFD(ifd);
            }
        }

    }
}
