/*
 * Runs the comments section of a detail page: it picks a rating, loads the comments for
 * PageStack's current detail ID, and posts a new comment with its score. The three rating buttons
 * act as a radio group held in menu, which Start fills before selecting the top rating, so the
 * click handlers must not run before Start. Loaded comments are created under panel and tracked in
 * Commentslist, which refresh clears. The NoInternet, MoreComments and CommentLoading objects form
 * a status display that each step switches.
 */
using System.Collections.Generic;
using RTLTMPro;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CommentsManager : MonoBehaviour
{
    public GameObject panel;
    public Comment commentPrefab;

    private List<Comment> Commentslist = new List<Comment>();

    /// <summary>
    /// The three rating buttons in love, meh, hate order, built in Start.
    /// </summary>
    private List<MenuButton> menu;

    public RTLTextMeshPro commentText;
    public MenuButton love;

    public MenuButton meh;

    public MenuButton hate;
    public RTLTextMeshPro commentSuccessTxt;


    /// <summary>
    /// Score sent with the comment: 5, 3 or 1 from the chosen button, 5 by default.
    /// </summary>
    public int rate;

    public TMP_InputField2 input;

    public GameObject NoInternet;
    public GameObject MoreComments;
    public GameObject CommentLoading;

    public GameObject selectInputComment;

    private void OnEnable()
    {
        // The input is emptied each time the section is enabled.
        input.text = "";
    }

    // Start is called before the first frame update
    private void Start()
    {
        menu = new List<MenuButton>();
        menu.Add(love);
        menu.Add(meh);
        menu.Add(hate);
        LoveClicled();
    }

    public void LoveClicled()
    {
        // Every button is reset first and then only the chosen one is marked, so one stays
        // selected.
        for (var i = 0; i < menu.Count; i++)
            menu[i].onOtherButtonClicked();
        rate = 5;
        love.onClicked();
    }

    public void MehClicled()
    {
        for (var i = 0; i < menu.Count; i++)
            menu[i].onOtherButtonClicked();
        rate = 3;
        meh.onClicked();
    }

    public void HateClicled()
    {
        for (var i = 0; i < menu.Count; i++)
            menu[i].onOtherButtonClicked();
        rate = 1;
        hate.onClicked();
    }

    public void refresh(bool show)
    {
        // Old comments are destroyed only when a detail ID is set; the status objects below are
        // reset in every case, which shows the load-more button again.
        if (PageStack.instance.detailID != null)
        {
            foreach (var comment in Commentslist)
            {
                comment.unsetAvatar();
                Destroy(comment.gameObject);
            }

            Commentslist = new List<Comment>();
        }

        commentSuccessTxt.text = "";
        NoInternet.gameObject.SetActive(false);
        CommentLoading.gameObject.SetActive(false);
        MoreComments.gameObject.SetActive(true);
        selectInputComment.SetActive(true);
    }

    private void Update()
    {
    }

    public void onShowCommentsClicked()
    {
        NoInternet.gameObject.SetActive(false);
        MoreComments.gameObject.SetActive(false);
        CommentLoading.gameObject.SetActive(true);
        var id = PageStack.instance.detailID;
        // Without an ID no request is made and the no-connection state is shown.
        if (id != null)
            getComments(id);
        else
        {
            CommentLoading.gameObject.SetActive(false);
            NoInternet.gameObject.SetActive(true);
        }
    }

    public void getComments(string id)
    {
        UtilityClass.Log("getComment");
        var url = NetworkManager.COMMENTS + id;
        NetworkManager.instance.Get(url,
            delegate(string text)
            {
                CommentLoading.gameObject.SetActive(false);
                UtilityClass.Log(text);
                var json = JSON.Parse(text);
                // Each element of the returned array becomes one comment, appended after any
                // already shown.
                for (var i = 0; i < json.Count; i++) setComments(json[i]);
            }, delegate(string error)
            {
                UtilityClass.Log(error);
                CommentLoading.gameObject.SetActive(false);
                NoInternet.gameObject.SetActive(true);
            });
    }

    public void setComments(JSONNode json)
    {
        // A field whose cast gives null is replaced by a single space below.
        var user = (string) json["user"];
        var comment_text = (string) json["comment_text"];
        var user_avatar = (string) json["user_avatar"];
        var comment = Instantiate(commentPrefab, panel.transform);
        var avatar = comment.avatar;


        // The avatar downloads separately: the comment appears at once, its image is filled in
        // when the bytes arrive, and failures are only logged.
        NetworkManager.instance.GetFile(user_avatar,
            delegate(byte[] file) { SetImage(file, avatar); },
            delegate(string err) { UtilityClass.Log(err); });

        comment.name.SetText(user != null ? user : " ", false);
        comment.text.SetTextAndWrap(comment_text != null ? comment_text : " ", false, false);

        comment.gameObject.SetActive(true);
        Commentslist.Add(comment);
    }

    public void SetImage(byte[] file, Image image)
    {
        var sprite = getSprite(file);
        // Leaves the image unchanged when decoding failed or the target is gone.
        if (sprite != null && image != null) image.GetComponent<Image>().sprite = sprite;
    }

    private Sprite getSprite(byte[] file)
    {
        // The 8x8 size is only a start, because LoadImage resizes the texture to the decoded
        // image; on failure the texture is destroyed and null returned.
        var texture = new Texture2D(8, 8);

        Sprite sprite = null;
        if (texture.LoadImage(file))
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        else
            Destroy(texture);
        return sprite;
    }

    public void sendComment()
    {
        // Drops the last character of the displayed text's original string before sending.
        var comment = commentText.OriginalText.Remove(commentText.OriginalText.Length - 1);
        UtilityClass.Log("comment" + comment + rate);

        // Without a saved token the login popup is shown and nothing is posted.
        if (PlayerPrefs.GetString("token", "") == "")
        {
            ScreenManager.instance.ShowWaitPage(false);
            ScreenManager.instance.ShowLoginPopUp(true);
            return;
        }


        var id = PageStack.instance.detailID;
        var url = NetworkManager.COMMENTS + id;

        var json = new JSONObject();
        json.Add("comment_text", comment);
        json.Add("score", rate);
        NetworkManager.instance.Post(url, json.ToString(),
            delegate(string text)
            {
                // An empty comment means only the score was sent, and that choice picks one of two
                // fixed messages.
                commentSuccessTxt.text = comment == "" ? "امتیاز شما ثبت شد" : " نظر شما به زودی نمایش داده می شود";
                var res = JSON.Parse(text);
                UtilityClass.Log(res);
            }, delegate(string error)
            {
                // The request body is logged with the error.
                UtilityClass.Log(error + json.ToString());
            });
    }
}
