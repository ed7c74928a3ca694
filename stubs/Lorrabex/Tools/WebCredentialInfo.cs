// メーカーの Lorrabex ライブラリの代替（stubs/Lorrabex）：クライアントの認証情報
namespace Lorrabex.Tools
{
    public class WebCredentialInfo
    {
        // ユーザー名
        public string strCredUserName;
        // 秘密情報（サーバーに登録されたユーザーのハッシュ）
        public string strCredSecret;

        public WebCredentialInfo(string strInUserName, string strInSecret)
        {
            strCredUserName = strInUserName;
            strCredSecret = strInSecret;
        }

        public WebCredentialInfo(WebCredentialInfo Object)
        {
            strCredUserName = Object.strCredUserName;
            strCredSecret = Object.strCredSecret;
        }
    }
}
