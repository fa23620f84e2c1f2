/*
 * The layouts a Dialog can take (Dialog.SetStyle): which buttons show and which optional part
 * (progress bar, share items, special button, input field) is switched on.
 */
namespace JALRERA.UI
{
    public enum DialogStyle
    {
        OK,             // OKのみ
        YesNo,          // はい/いいえ
        MessageOnly,    // ボタンなし
        Progress,       // プログレスバー（ボタンなし）
        Share,          // シェア/閉じる
        Events,         // 特別ボタン付き
        InputField,     // 入力欄/OK
        Detail = OK,    // 詳細メッセージ/OK
    }
}
