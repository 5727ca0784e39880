using MessagePack;
using System;
using System.Runtime.Serialization;
using Utf8Json;

/// <summary>
/// IsGet is read as an int here, while the point reward model reads is_get as a bool.
/// </summary>
[Serializable]
public class LoginBonusModel : UserItemModel
{
    /// <summary>
    /// ログイン回数
    /// </summary>
    [DataMember(Name = "login_count")]
    public int LoginCount;

    /// <summary>
    /// 受け取り済みであるかどうか
    /// </summary>
    [DataMember(Name = "is_get")]
    public int IsGet;

    /// <summary>
    /// 次の受取できるログイン回数
    /// </summary>
    [DataMember(Name = "now_get")]
    public int NowGet;

    /// <summary>
    /// 演出ログインボーナスの状態(Class)
    /// View(詳細ページ)側で再度セットする必要がある
    /// </summary>
    public int Status;

    /// <summary>
    /// ItemTypeごとのView情報が有効かどうか
    /// </summary>
    /// <returns></returns>
    public bool IsEnableInfo()
    {
        // Info is only enabled for item types 2, 4, 6 and 12, the types listed on UserItemModel.
        // Any other value, including 0, gives false.
        switch (ItemType)
        {
            case 2: // 経験値
            case 4:　// ゴールド
            case 6:　// エーテル
            case 12:　// バトルポイント
                return true;
        }
        return false;
    }
}
