/// <summary>
/// Interface languages. Each name is also the element name of that language's text in LangTexts.
/// </summary>
public enum Languages
{
    EN,
    TR,
    RU,
    ZH,
    KO,
    JA,
    PT,
    DE,
    FR,
    ES,
    IT
}
