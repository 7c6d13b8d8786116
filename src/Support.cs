/*
 * Builds the support page from a remote HTML document that HtmlAgilityPack downloads and parses.
 * Load reads list items into description entries, images under the icons1 and icons2 divs into
 * NetSupportPref tiles, the email and phone links into text, and the icons3 links into contact
 * buttons. Every image is fetched through NetworkManager with a path relative to url. A
 * WebException switches to the offline object and sets isOffline.
 */
using System.Net;
using HtmlAgilityPack;
using UnityEngine;
using UnityEngine.UI;

public class Support : MonoBehaviour
{
    public DescriptionSupportPref Description;
    public DescriptionSupportPref Description1;
    public DescriptionSupportPref Description2;
    public NetSupportPref Network;
    public ContactSupportPref1 contact;
    
    public Transform DescriptionTransform;
    public Transform FreeTransform;
    public Transform PartTransform;
    public Transform contactTransform;

    public Text Email;
    public Text tel;
    public GameObject network;
    public GameObject offline;
    /// <summary>
    /// Set by a failed Load and read by OnEnable to decide whether to try again.
    /// </summary>
    public bool isOffline;
    public string url = "https://support.kidsvideo.example";

    // Start is called before the first frame update
    void Start()
    {
        Load();
    }

    void OnEnable()
    {
        // Start makes the first load; the page is loaded again only after a previous attempt went
        // offline.
        if(isOffline)
        Load();
    }

    public void Load()
    {
        network.SetActive(true);
        offline.SetActive(false);
        isOffline = false;
        // HtmlWeb.Load downloads and parses synchronously, so the calling frame waits for the
        // response.
        var webGet = new HtmlWeb();
        try
        {


            var document = webGet.Load(url);
            document.OptionFixNestedTags = true;
            document.OptionEmptyCollection = true;

            if ( document.DocumentNode != null)
            {
                var bodyNode = document.DocumentNode.SelectSingleNode("//body");

                if (bodyNode != null)
                {
                    var child = bodyNode.SelectSingleNode("//*[@id=\"description\"]");

                    // XPath starting with // searches the whole document, not just the body.
                    // SelectNodes returns an empty collection when nothing matches.
                    var DescriptionNodes = bodyNode.SelectNodes("//ul/li");
                    int i = 0;
                    // The first two li texts go into the fixed Description1 and Description2. From
                    // the third item on, a copy of the Description template is created under
                    // DescriptionTransform, so five items fill both fixed entries and create three
                    // copies. InnerHtml is used, so markup inside an item is copied into the text.
                    foreach (var item in DescriptionNodes)
                    {
                        if (i == 0)
                        {
                            Description1.title.text = item.InnerHtml;
                        }
                        else if (i == 1)
                        {
                            Description2.title.text = item.InnerHtml;
                        }
                        else
                        {
                            DescriptionSupportPref newDes = Instantiate(Description, DescriptionTransform);
                            newDes.title.text = item.InnerHtml;
                            newDes.gameObject.SetActive(true);
                        }
                        i++;
                    }

                    var FreeImgNodes = bodyNode.SelectNodes("//div[@id=\"icons1\"]/div/img");
                    i = 0;
                    // if we find some candidates
                    foreach (var item in FreeImgNodes)
                    {
                        if (item.Attributes["src"].Value != null)
                        {
                            var imageurl = item.Attributes["src"].Value;
                            // src values are relative, and LoadNetWork prefixes them with url and
                            // a slash.
                            LoadNetWork(i, imageurl, FreeTransform);
                        }
                        i++;
                    }
                    var PartImgNodes = bodyNode.SelectNodes("//div[@id=\"icons2\"]/div/img");
                    // if we find some candidates
                    foreach (var item in PartImgNodes)
                    {
                        if (item.Attributes["src"].Value != null)
                        {
                            var imageurl = item.Attributes["src"].Value;
                            LoadNetWork(1, imageurl, PartTransform);
                            
                        }
                    }
                    var emailNode = bodyNode.SelectSingleNode("//div[@id=\"email\"]/a");
                    Email.text = emailNode.InnerHtml;

                    // The phone link is the anchor inside a div nested in the same email div.
                    var telNode = bodyNode.SelectSingleNode("//div[@id=\"email\"]/div/a");
                    
                    tel.text = telNode.InnerHtml;
                    
                    var ContactSupportPrefs = bodyNode.SelectNodes("//div[@id=\"icons3\"]/a/img");

                    // Links and images are matched by position: the counter-th anchor in icons3
                    // gets the counter-th img, so each anchor is expected to hold one image.
                    var ContactLinkNodes = bodyNode.SelectNodes("//div[@id=\"icons3\"]/a");

                    var counter = 0;

                    foreach (var item in ContactLinkNodes)
                    {
                        // Each contact button is created and shown at once, and its image is set
                        // later when the request completes through the callback.
                        ContactSupportPref1 newContact = Instantiate(contact, contactTransform);
                        
                        newContact.gameObject.SetActive(true);
                        
                        if (item.Attributes["href"].Value!=null)
                        {
                            var link = item.Attributes["href"].Value;
                            newContact.SetUrl(link);
                        }
                        if (ContactSupportPrefs[counter].Attributes["src"].Value != null)
                        {

                            var imageurl = ContactSupportPrefs[counter].Attributes["src"].Value;

                            NetworkManager
                                .instance
                                .GetFile(url + "/" + imageurl, (file) =>
                                {
                                    newContact.SetBGImage(file);
                                }, (err) =>
                                {
                                    UtilityClass.Log(err);
                                });
                        }
                        counter++;

                    }


                }
            }
        }
        catch (WebException e)
        {
            // Only a WebException is caught here, and it shows the offline object in place of the
            // network one.
            UtilityClass.Log(e.ToString());

            isOffline = true;
            network.SetActive(false);
            offline.SetActive(true);

        }
                 

    }


    /// <summary>
    /// Creates and shows a NetSupportPref under trans at once. Its background is filled when the
    /// request for url/val succeeds; a failure is only logged and leaves the image unset.
    /// </summary>
    public void LoadNetWork(int i, string val, Transform trans)
    {
        NetSupportPref newPic = Instantiate(Network, trans);
        NetworkManager
            .instance
            .GetFile(url + "/" + val, (file) =>
            {
                newPic.SetBGImage(file);
            }, (err) =>
            {
                UtilityClass.Log(err);
            });
        newPic.gameObject.SetActive(true);

    }
}
