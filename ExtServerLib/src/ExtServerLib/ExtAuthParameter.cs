/*
 * Holds a username, realm and A1 hash so the password itself is not stored. Instances come from
 * the direct constructor, from a copy of another instance, or from CreateFromParameter, which
 * hashes the credentials first.
 */
using System;

namespace ExtServerLib {
  public class ExtAuthParameter {
    private string strA1Hash;
    /// <summary>
    /// ユーザー名
    /// </summary>
    public string Username { get; }

    /// <summary>
    /// リアルム
    /// </summary>
    public string Realm { get; }

    /// <summary>
    /// A1ハッシュ
    /// </summary>
    /// <exception cref="System.InvalidOperationException">A1ハッシュが生成されていない</exception>
    public string A1Hash {
      get {
        if(string.IsNullOrEmpty(strA1Hash)) {
          throw new System.InvalidOperationException("A1ハッシュが生成されていません");
        }
        return strA1Hash;
      }
    }

    /// <summary>
    /// コンストラクタ 直接指定
    /// </summary>
    /// <param name="username">ユーザー名</param>
    /// <param name="realm">リアルム</param>
    /// <param name="a1Hash">A1ハッシュ</param>
    /// <exception cref="ArgumentException">A1ハッシュが空</exception>
    public ExtAuthParameter(string username, string realm, string a1Hash) {
      // Null or empty hashes are rejected here, so the A1Hash getter does not throw for instances
      // built this way. Username and realm are not checked.
      if(string.IsNullOrEmpty(a1Hash)) {
        throw new ArgumentException("A1ハッシュが空です");
      }
      Username = username;
      Realm = realm;
      strA1Hash = a1Hash;
    }

    /// <summary>
    /// コンストラクタ 別のインスタンスをコピー
    /// </summary>
    /// <param name="from">元となるインスタンス</param>
    public ExtAuthParameter(ExtAuthParameter from) {
      Username = from.Username;
      Realm = from.Realm;
      // Reads through the A1Hash getter, so its empty check applies, and a null from fails on
      // dereference.
      strA1Hash = from.A1Hash;
    }

    /// <summary>
    /// A1ハッシュを生成
    /// </summary>
    public static ExtAuthParameter CreateFromParameter(string username, string password, string realm) {
      // With user "u", realm "r" and password "p", the source is "u:r:p", hashed as UTF-8 bytes.
      var strHashSrc = username + ":" + realm + ":" + password;
      var strHashHex = Tools.MP.mGetDataHashMD5HexString(System.Text.Encoding.UTF8.GetBytes(strHashSrc));
      return new ExtAuthParameter(username, realm, strHashHex);
    }
  }
}
