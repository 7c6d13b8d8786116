/*
 * Drives the profile screens through NetworkManager.instance requests whose callbacks fill the
 * interface later. ShowAgeLockPopUp and setProfileData first destroy the buttons or rows they
 * built last time, then rebuild them from the server reply and keep the new objects in lists so
 * the next call can destroy them in turn. selectedAge is set from the reply entry marked is_set,
 * and saveAgeLimit posts whatever value it holds. Lock removal and the store link are single
 * requests. Errors are only logged, and some paths also hide the wait page.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using UPersian.Components;

/// <summary>
/// The profile area: liked and watched lists, the age-lock page with its locked titles, and the
/// profile page with the active subscriptions.
/// </summary>
public class ProfileMenu : MonoBehaviour
{
    public ListPage likedList;
    public ListPage watchedList;

    [Header("AgeLock")]
    public ageLimitPrefab agePrefab;
    public Transform ageParent;
    /// <summary>
    /// Replaced on each ShowAgeLockPopUp, so it holds only the age buttons from the latest reply,
    /// in reply order.
    /// </summary>
    public List<MenuButton> limitMenu = new List<MenuButton>();
    /// <summary>
    /// saveAgeLimit appends this value to the SAVEAGE address as it stands, so the value must be a
    /// valid age id before saving.
    /// </summary>
    public string selectedAge;
    public Collection listLock;

    [Header("Profile")]
    public RtlText nickname;
    public Text mobile;
    public Image avatar;
    public SubPrefab subPrefab;
    public Transform subParent;

    /// <summary>
    /// These are the objects made by the last rebuild, kept so the next rebuild can destroy them.
    /// </summary>
    List<ageLimitPrefab> ages = new List<ageLimitPrefab>();
    List<SubPrefab> subs = new List<SubPrefab>();

    /// <summary>
    /// Without a saved token the login popup opens instead.
    /// </summary>
    public bool isLoginCheckWhenClicked()
    {
        if (!string.IsNullOrEmpty(NetworkManager.token))
            return true;
        ScreenManager.instance.ShowLoginPopUp(true);
        return false;
    }

    public void setLikedFilmData()
    {
        likedList.ShowList();
    }

    public void setSeenFilmData()
    {
        watchedList.ShowWatchedFilms();
    }

    /// <summary>
    /// Rebuilds one button per age limit, the one marked is_set selected, and reloads the locked
    /// titles at the same time.
    /// </summary>
    public void ShowAgeLockPopUp()
    {
        foreach (ageLimitPrefab a in ages)
        {
            Destroy(a.gameObject);
        }
        ages = new List<ageLimitPrefab>();
        limitMenu = new List<MenuButton>();

        NetworkManager.instance.Get(NetworkManager.SAVEAGE, (text) =>
        {
            JSONNode json = JSONNode.Parse(text);
            for (int i = 0; i < json.Count; i++)
            {
                // Entries that compare equal to null are skipped and produce no button.
                if (json[i] == null) continue;
                ageLimitPrefab age = Instantiate(agePrefab, ageParent);
                age.id = json[i]["id"];
                age.faName.text = json[i]["title"];
                age.gameObject.SetActive(true);
                ages.Add(age);
                limitMenu.Add(age.mbutton);
                // Every button gets either onClicked or onOtherButtonClicked, so none keeps the
                // prefab's state. If several entries carry is_set, the last one leaves its id in
                // selectedAge.
                if (json[i]["is_set"] == true)
                {
                    selectedAge = age.id;
                    age.mbutton.onClicked();
                }
                else
                {
                    age.mbutton.onOtherButtonClicked();
                }
            }
        }, (err) =>
        {
            UtilityClass.Log(err);
        });
        listLock.showLockFilm();
    }

    /// <summary>
    /// Saves selectedAge, then reloads the home rows under that limit.
    /// </summary>
    public void saveAgeLimit()
    {
        ScreenManager.instance.ShowWaitPage(true);
        // The body is an empty JSON object because the age travels in the address: selectedAge "3"
        // posts to SAVEAGE + "3".
        NetworkManager.instance.Post(NetworkManager.SAVEAGE + selectedAge, new JSONObject().ToString(), (text) =>
        {
            UtilityClass.Log(text);
            // The wait page stays up until both home reload calls have been started.
            ScreenManager.instance.HomeController.refresh();
            ScreenManager.instance.HomeController.OnMoreCartoonsClicked();
            ScreenManager.instance.ShowWaitPage(false);
        }, (err) =>
        {
            UtilityClass.Log(err);
            ScreenManager.instance.ShowWaitPage(false);
        });
    }

    /// <summary>
    /// On success onComplete gets the reply text. On failure only the log and hiding the wait page
    /// happen, so onComplete is not called.
    /// </summary>
    public void deleteLock(string id, Action<string> onComplete)
    {
        NetworkManager.instance.Delete(NetworkManager.LOCKPRODUCT + id, new JSONObject().ToString(), onComplete, (err) =>
        {
            UtilityClass.Log(err);
            ScreenManager.instance.ShowWaitPage(false);
        });
    }

    public void setProfileData()
    {
        NetworkManager.instance.Get(NetworkManager.PROFILE, (text) =>
        {
            JSONNode json = JSONNode.Parse(text);
            nickname.text = json["nickname"];
            mobile.text = json["mobile"];
            string avatarAddress = json["avatar"];
            // The avatar is fetched in a second request only when an address is given, and the
            // wait page is hidden without waiting for that request.
            if (!avatarAddress.IsNullOrEmpty())
            {
                NetworkManager.instance.GetFile(avatarAddress, (file) =>
                {
                    UtilityClass.SetImage(file, avatar);
                }, (err) =>
                {
                    UtilityClass.Log(err);
                });
            }
            ScreenManager.instance.ShowWaitPage(false);
        }, (err) =>
        {
            UtilityClass.Log(err);
            ScreenManager.instance.ShowWaitPage(false);
        });

        // Subscription rows are cleared and requested at the same time as the profile request, and
        // their reply does not touch the wait page.
        foreach (SubPrefab s in subs)
        {
            Destroy(s.gameObject);
        }
        subs = new List<SubPrefab>();
        NetworkManager.instance.Get(NetworkManager.SUBSCRIPTIONS, (text) =>
        {
            JSONNode active = JSONNode.Parse(text)["active_subs"];
            for (int i = 0; i < active.Count; i++)
            {
                SubPrefab sub = Instantiate(subPrefab, subParent);
                sub.Title.text = active[i]["title"];
                sub.gheymat.text = active[i]["price"];
                // The raw dates are stored on the row as well as shown converted, and setLeftDate
                // is called only after both are set.
                sub.d_added = active[i]["date_added"];
                sub.d_expire = active[i]["date_expire"];
                sub.startDate.text = UtilityClass.convertTime(sub.d_added);
                sub.FinTime.text = UtilityClass.convertTime(sub.d_expire);
                sub.gameObject.SetActive(true);
                sub.setLeftDate();
                subs.Add(sub);
            }
        }, (err) =>
        {
            UtilityClass.Log(err);
        });
    }

    public void openSubscriptionurl()
    {
        // The store address is not fixed in the client. It is requested on each call and opened
        // from the reply's url field.
        NetworkManager.instance.Get(NetworkManager.STOREOPERATOR, (text) =>
        {
            UtilityClass.OpenURL(JSONNode.Parse(text)["url"]);
        }, (err) =>
        {
            UtilityClass.Log(err);
        });
    }
}
