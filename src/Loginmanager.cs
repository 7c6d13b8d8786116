/*
 * Runs the phone-number login. Login posts the number and moves to code entry. The five code
 * fields feed ValueReset, which submits through valid once all five hold text, and a correct code
 * stores the token through UserLoginProccess. The account's children are then fetched as buttons,
 * and selectChildProfile trades the chosen child for a new token. Storing or clearing the token
 * also refreshes and reloads the home rows in HomeRowControl. pageNumber decides what Enter does
 * in Update, and timeLeft gates the resend button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using GameAnalyticsSDK;
using SimpleJSON;
using UPersian.Components;
using TMPro;
using RTLTMPro;

public class LoginManager : MonoBehaviour
{
    #region Declarations
    /// <summary>
    /// Set to 1 by Refresh, 2 by a successful Login and 3 by a successful valid. gotoPage does not
    /// change it.
    /// </summary>
    public int pageNumber = 0;

    [HeaderAttribute("EnterPhone")]
    public GameObject MobilePhoneEnter;
    public GameObject phoneNoCodeError;
    public Button loginbtn;
    public InputField phone;

    [HeaderAttribute("Validation")]
    public RtlText LoginText;
    public GameObject Validate;
    public GameObject validationCodeError;
    public Button validbtn;
    public Button resend;
    public RtlText timer;
    /// <summary>
    /// Set when ValueReset auto-submits a full code, so later edit events do not submit it again.
    /// valid clears it after a wrong code or a request error.
    /// </summary>
    bool isValidated = false;
    int focusMoves = 0;
    /// <summary>
    /// Code typed so far, rebuilt by ValueReset from the leading non-empty fields and sent by
    /// valid.
    /// </summary>
    public string s;
    /// <summary>
    /// Code fields. Indices 0 to 4 are read, so at least five are needed.
    /// </summary>
    public InputField[] inputs;

    [HeaderAttribute("Subscription")]
    public GameObject SubscribeCodeEnter;
    public GameObject GiftCodeError;
    public GameObject GiftCodeUsedError;
    public GameObject GiftCodeAlError;
    public Button SubmitGiftCodebtn;
    public InputField sub;

    public GameObject FamilyPanel;
    public GameObject childList;
    public ChildPrefab childPrefab;
    public int  totalkids, kidCount;

    /// <summary>
    /// Seconds until resend becomes interactable. It starts at 30 and Login sets it to 90.
    /// </summary>
    private float timeLeft = 30f;
    /// <summary>
    /// User id sent by selectChildProfile. It is not set in this class.
    /// </summary>
    public string selectedChild;
    List<ChildPrefab> Kidslist = new List<ChildPrefab>();
    public List<MenuButton> childrenMenu =new List<MenuButton>();
    #endregion

    void Start()
    {
        Refresh();
        inputs[0].Select();
        resend.interactable =false;
    }

    void Update()
    {
        // Counts down only while positive, so timeLeft stops just below zero and resend stays
        // enabled until Login resets it.
        if (timeLeft > 0)
            timeLeft -= Time.deltaTime;
        timer.text = timeLeft.ToInt().ToString();
        if (timeLeft < 0)
        {
            resend.interactable = true;
        }
        // Enter submits the phone on page 1 and the code on page 2, and is ignored on other pages.
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            if (pageNumber == 1)
            {
                Login(1);
            }
            else if (pageNumber == 2)
            {
                valid();
            }
        }
    }

    // Page 0 = none; 1 = mobile enter; 2 = validate; 3= subscribe;
    public void gotoPage(int i)
    {
        // Each page shows one panel and hides the other two. 0 hides all three, and any other
        // value changes nothing.
        if (i == 0)
        {
            MobilePhoneEnter.SetActive(false);
            Validate.SetActive(false);
            SubscribeCodeEnter.SetActive(false);
        }
        else if (i == 1)
        {
            MobilePhoneEnter.SetActive(true);
            Validate.SetActive(false);
            SubscribeCodeEnter.SetActive(false);
            phone.Select();
        }
        else if (i == 2)
        {
            MobilePhoneEnter.SetActive(false);
            Validate.SetActive(true);
            SubscribeCodeEnter.SetActive(false);
        }
        else if (i == 3)
        {
            MobilePhoneEnter.SetActive(false);
            Validate.SetActive(false);
            SubscribeCodeEnter.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the flow to its start by clearing the phone, code and gift fields and their errors,
    /// re-enabling the buttons, setting pageNumber to 1 and destroying the child buttons. The
    /// resend countdown is left as it is.
    /// </summary>
    public void Refresh()
    {
        phone.text = "";
        loginbtn.interactable = true;
        phoneNoCodeError.SetActive(false);

        isValidated = false;
        validbtn.interactable = true;
        validationCodeError.SetActive(false);
        for (int i = 0; i < 5; i++)
        {
            inputs[i].text = "";
        }
        inputs[0].Select();
        focusMoves = 0;

        GiftCodeError.SetActive(false);
        GiftCodeUsedError.SetActive(false);
        GiftCodeAlError.SetActive(false);
        SubmitGiftCodebtn.interactable = true;
        sub.text = "";
        pageNumber = 1;

        foreach (MenuButton b in childrenMenu)
        {
            Destroy(b.gameObject);
        }
        childrenMenu = new List<MenuButton>();
        ScreenManager.instance.ShowWaitPage(false);
    }

    /// <summary>
    /// time 2 adds the resend flag, and any other value sends a plain request.
    /// </summary>
    public void Login(int time)
    {       
        loginbtn.interactable = false;
        resend.interactable = false;
        // Restarts the countdown at 90 seconds, and resend stays disabled until Update sees it
        // drop below zero.
        timeLeft = 90;
        string add = NetworkManager.LOGIN1;
        var data = new JSONObject();
        if (time == 2)
            data.Add("resend", true);
        data.Add("mobile", phone.text);
        data.Add("device_id", SystemInfo.deviceUniqueIdentifier);
        // OS and model are sent as the fixed string "win".
        data.Add("device_os", "win");
        data.Add("device_model", "win");
        UtilityClass.Log("d" + data.ToString());
        phoneNoCodeError.SetActive(false);
        NetworkManager.instance.Post(add, data.ToString(), (str) =>
        {
            UtilityClass.Log(str);
            JSONNode json = JSONNode.Parse(str);
            UtilityClass.Log(json["error"]);
            // An error value of 0 means the code was sent. Any other value shows the phone error
            // and re-enables login for a retry.
            if (json["error"] == 0)
            {
                pageNumber = 2;
                Validate.SetActive(true);
                LoginText.text = "کد به شماره " + phone.text + " ارسال شد";
            }
            else
            {
                phoneNoCodeError.SetActive(true);
                loginbtn.interactable = true;
            }
        }, (err) =>
        {
            UtilityClass.Log(err);
            loginbtn.interactable = true;
            PopUpmanager.instance.AllError.SetActive(true);
        });
    }

    public void valid()
    {   
        validationCodeError.SetActive(false);
        // Fewer than five characters shows the code error without sending a request.
        if (s.Length < 5)
        {
            validationCodeError.SetActive(true);
            return;
        }
        validbtn.interactable = false;
        string add = NetworkManager.LOGIN2;
        var data = new JSONObject();
        data.Add("mobile", phone.text);
        data.Add("device_id", SystemInfo.deviceUniqueIdentifier);
        data.Add("verification_code", s);
        UtilityClass.Log("d" + add);
        NetworkManager.instance.Post(add, data.ToString(), (str) =>
        {
            // The analytics event fires for every response, before the error value is checked.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Login", 1);
            JSONNode json = JSONNode.Parse(str);
            if (json["error"] == 0)
            {
                UserLoginProccess(json);
                
                    pageNumber = 3;                   
                    SubscribeCodeEnter.SetActive(false);
                    // UserLoginProccess closes the wait page at its end. It is reopened here and
                    // stays open until every child avatar has loaded or failed.
                    ScreenManager.instance.ShowWaitPage(true);                    
                    ScreenManager.instance.ShowLoginProcess(false);
                    getChildFamily((text)=>
                    {
                        FamilyPanel.SetActive(true);                       
                        JSONNode children = JSONNode.Parse(text);
                        kidCount = 0;
                        totalkids = children.Count;
                        // Children are added from last to first. totalkids is set before any
                        // avatar request, so setAvatarInList can tell when all have finished.
                        for (int i = children.Count - 1; i >= 0; i--)
                        {
                            setAvatarInList(children[i]);
                        }
                    },(requestFailed)=>
                    {
                        // Runs for a request error and for an empty child list alike, and either
                        // way the family panel stays hidden.
                        FamilyPanel.SetActive(false);
                        ScreenManager.instance.ShowWaitPage(false);
                        UtilityClass.Log("error on get" + requestFailed.ToString());
                    });
            }
            else
            {
                validbtn.interactable = true;
                validationCodeError.SetActive(true);
                // A wrong code clears all five fields and isValidated, so the next full code is
                // submitted again.
                for (int i = 0; i < 5; i++)
                {
                    inputs[i].text = "";
                }
                isValidated = false;
                inputs[0].Select();
                focusMoves = 0;
            }
        },
        (err) =>
        {
            UtilityClass.Log(err);
            validbtn.interactable = true;
            isValidated = false;
            PopUpmanager.instance.AllError.SetActive(true);
        });
    }

    public void UserLoginProccess(JSONNode response)
    {
        // Nothing happens unless the response holds a token.
        if (response["token"] != null)
        {
            UtilityClass.Log("found token");
            // response now refers to the token node, which is stored as a string in
            // NetworkManager.token and in PlayerPrefs under "token".
            response = response["token"];
            NetworkManager.token = response;
            PlayerPrefs.SetString("token", response);
            ScreenManager.instance.SetViewLogin(true);
            ScreenManager.instance.showUserImage(true);
            // refresh must run before OnMoreCartoonsClicked. It destroys the current rows and
            // resets paging to page 1, and the reload then resolves the age limit with the new
            // token.
            ScreenManager.instance.HomeController.refresh();
            ScreenManager.instance.HomeController.OnMoreCartoonsClicked();
            // An open detail page with a non-empty detailID is reloaded after login.
            if (PageStack.instance.detailID != "" && PageStack.instance.DetailPage.activeSelf)
            {
                ProductPage productPage = PageStack.instance.DetailPage.GetComponent<ProductPage>();
                if (productPage != null)
                {
                    ScreenManager.instance.ShowWaitPage(true);
                    productPage.RefreshAndSetData();
                }
            }
            ScreenManager.instance.ShowWaitPage(false);
        }
    }

    private void getChildFamily(System.Action<string> onComplete ,System.Action<bool> onGetFailed)
    {
        string add = NetworkManager.GETCHILD;
        NetworkManager.instance.Get(add, (text) =>
        {
            UtilityClass.Log(text);
            // An empty body or empty array is reported as false and a request error as true.
            if (text.IsNullOrEmpty() || text == "[]")
            {
                onGetFailed(false);
                return;
            }
            onComplete(text);
        }
        , (err) => {
            UtilityClass.Log(err);
            onGetFailed(true);
        });
    }

    /// <summary>
    /// Applies an already known token the same way as UserLoginProccess and adds the login
    /// analytics event, but does not reload an open detail page.
    /// </summary>
    public void setLoginInformation(string token)
    {
        NetworkManager.token = token;
        PlayerPrefs.SetString("token", token);
        ScreenManager.instance.SetViewLogin(true);
        GameAnalytics.NewDesignEvent("Login", 1);
        ScreenManager.instance.showUserImage(true);
        ScreenManager.instance.HomeController.refresh();
        ScreenManager.instance.HomeController.OnMoreCartoonsClicked();
    }

    public void EditNumber()
    {
        Refresh();
        gotoPage(1);
    }

    public void EnterSubscribtion()
    {
        // The gift code is appended to the endpoint address exactly as typed.
        string add = NetworkManager.POSTGIFT + sub.text;
        GiftCodeError.SetActive(false);
        GiftCodeUsedError.SetActive(false);
        GiftCodeAlError.SetActive(false);
        SubmitGiftCodebtn.interactable = false;
        NetworkManager.instance.Get(add, (str) =>
        {
            JSONNode json = JSONNode.Parse(str);
            bool succed = json["success"].AsBool;
            string message = json["message"];
            UtilityClass.Log(str);
            if (succed == true)
            {
                SubmitGiftCodebtn.interactable = true;
                UtilityClass.Log(str);
                PlayerPrefs.SetInt("subscribed", 1);
                ScreenManager.instance.ShowLoginProcess(false);
                GameAnalytics.NewDesignEvent("Gift_Used");
            }
            else
            {
                SubmitGiftCodebtn.interactable = true;
                // Errors are told apart by substrings of the server message. A message matching
                // neither shows no error panel, though the button is re-enabled on every path.
                if (message.Contains("used one"))
                {
                    GiftCodeUsedError.SetActive(true);
                }
                else if (message.Contains("You already have it"))
                {
                    GiftCodeAlError.SetActive(true);
                }
            }
        },
        (err) =>
        {
            SubmitGiftCodebtn.interactable = true;
            UtilityClass.Log(err);
            // Only errors containing "network problem" show the gift-code error panel.
            if (err.Contains("network problem"))
            {
                GiftCodeError.SetActive(true);
            }
        });
    }

    public void CopyToSubscription()
    {
        // Appends the clipboard to any text already in the field rather than replacing it.
        sub.text += GUIUtility.systemCopyBuffer;
    }

    public void LogOut()
    {
        // Clears the token in memory and in PlayerPrefs. The home rows then reload with the limit
        // "3", because findAgeLimit finds no token.
        NetworkManager.token = "";
        PlayerPrefs.SetString("token", "");
        ScreenManager.instance.showUserImage(false);
        ScreenManager.instance.SetViewLogin(false);

        ScreenManager.instance.HomeController.refresh();
        ScreenManager.instance.HomeController.OnMoreCartoonsClicked();

        PageStack.instance.MenuController.enableToggleFromCode(PageName.HOMEPAGE);
    }

    public void HasSubscribtion(System.Action<bool> onComplete)
    {
        string add = NetworkManager.SUBSCRIPTIONS;
        NetworkManager.instance.Get(add, (text) =>
        {
            UtilityClass.Log(text);
            string results = JSONNode.Parse(text)["active_subs"].ToString();
            // A missing or empty active_subs list and a failed request both report false, so
            // callers cannot tell them apart.
            if (results.IsNullOrEmpty() || results == "[]")
            {
                onComplete(false);
                return;
            }
            onComplete(true);
        },
        (err) =>
        {
            UtilityClass.Log(err);
            onComplete(false);
        }); 
    }

    public void ValueReset(int i)
    {
        // Rebuilds s from the fields in order up to the first empty one. For example, fields "1",
        // "2", "", "4", "" give "12", so filling a later field alone does not complete the code.
        s = "";
        for (int j = 0; j < 5; j++)
        {
            if (!inputs[j].text.IsNullOrEmpty())
                s += inputs[j].text;
            else
                break;
        }
        // While the code is incomplete, focus moves from the edited field to the next, wrapping
        // from the fifth back to the first.
        if (inputs[i].text != "" && s.Length < 5)
        {
            if (i != 4)
                inputs[i + 1].Select();
            else
                inputs[0].Select();
            focusMoves++;
        }
        // Submits automatically once, and isValidated blocks repeats until valid clears it.
        if (s.Length == 5 && isValidated == false)
        {
            isValidated = true;
            valid();
        }
    }

    public void OnEdited(int index)
    {
        inputs[index].Select();
    }

    /// <summary>
    /// Adds a child button. kidCount is raised for each avatar loaded or failed, and the wait page
    /// closes once kidCount reaches totalkids, the list size.
    /// </summary>
    public void setAvatarInList(JSONNode json)
    {
        string id = json["id"];
        string fileaddress = json["avatar"];
        string name = json["nickname"];
        ChildPrefab child = Instantiate(childPrefab, childList.transform);
        UnityEngine.UI.Image avatar = child.avatar;

        // The avatar loads asynchronously, and the name and id below are set without waiting for
        // it.
        NetworkManager.instance.GetFile(fileaddress, (file) =>
        {
            UtilityClass.SetImage(file, avatar);
            kidCount++;
            if (totalkids <= kidCount)
                ScreenManager.instance.ShowWaitPage(false);
        }, (err) => {
            UtilityClass.Log(fileaddress);
            UtilityClass.Log(err);
            kidCount++;
            if (totalkids <= kidCount)
                ScreenManager.instance.ShowWaitPage(false);
         });

        TextEx.SetText(child.username, name);
        child.id = id;
        child.gameObject.SetActive(true);
        Kidslist.Add(child);
        childrenMenu.Add(child.mbutton);
        // OnCllick is invoked on each child as it is added. With the reverse loop in valid, the
        // call for the first list entry comes last.
        child.OnCllick();
    }

    public void selectChildProfile()
    {
        ScreenManager.instance.ShowWaitPage(true);
        // Requests a token for the child in selectedChild on this device.
        string add = NetworkManager.SELECTCHILD + "?user_id=" + selectedChild + "&device_id=" + SystemInfo.deviceUniqueIdentifier;
        NetworkManager.instance.Get(add, (text) =>
        {
            // The family panel closes on any response. Only error 0 passes the reply to
            // UserLoginProccess, which acts only if it holds a token.
            FamilyPanel.SetActive(false);
            JSONNode json = JSONNode.Parse(text);
            if (json["error"] == 0)
            {
                UserLoginProccess(json);
            }
            else
            {
                ScreenManager.instance.ShowWaitPage(false);
                PopUpmanager.instance.AllError.SetActive(true);
            }
        }, (err) =>
        {
            UtilityClass.Log(err);
            ScreenManager.instance.ShowWaitPage(false);
            PopUpmanager.instance.AllError.SetActive(true);
        });
    }
}
