/// <summary>
/// The first nine values are the bottom menu's toggle indexes.
/// </summary>
public enum PageName
{
    EDITPROFILE = 0,
    HOMEPAGE = 1,
    CATEGORY = 2,
    DOWNLOAD = 3,
    SUPPORT = 4,
    BOOKMARK = 5,
    LockPanel = 6,
    WATCHED = 7,
    NULLPAGE = 8,
    FIRSTPAGE,
    DETAIL,
    COLLECTION,
    SEARCH,
    PLAYFILM
}
