/*
 * Builds and animates a finish banner stretched between the LeftLimit and RightLimit children of
 * this object, and registers each car in GameData when the level starts. Start reads the two limit
 * positions, derives a direction across the line and calls SetBanner, which places, scales and
 * optionally mirrors the banner parts; the cars are then added and the banner hidden. Each frame
 * Update scrolls six strips along X or Z, depending on isZDifferent, and recycles them once they
 * pass the right limit. SetCanPassFinalLine, called by the checkpoints, stores whether the line
 * may be crossed and shows the banner only on the final lap outside Survival mode.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FinishLevel : NetworkBehaviour
{
    private Vector2 finalLineSegment;
    private Vector2 finalLineNormalised;
    /// <summary>
    /// World positions of the RightLimit and LeftLimit children, read once in Start; they anchor
    /// the borders, set the banner width and mark where scrolling strips wrap.
    /// </summary>
    private Vector3 finalLineRight, finalLineLeft;

    private GameObject banner;
    /// <summary>
    /// Sprite size of TopScrollingPart: its x is the spacing between strips and the recycle step,
    /// its y sets how far the strips sit above and below the background.
    /// </summary>
    private Vector2 scrollBannerSize;

    /// <summary>
    /// Changed only through SetCanPassFinalLine, which also decides whether the banner is visible.
    /// </summary>
    [SerializeField] private bool canPassFinalLine = false;

    /// <summary>
    /// When true, SetBanner mirrors the background, the text and all six scrolling strips
    /// horizontally.
    /// </summary>
    public bool flipBanner = false;

    /// <summary>
    /// Selects the layout where strips are spaced and recycled along world Z instead of X and the
    /// two borders are swapped.
    /// </summary>
    public bool isZDifferent = false;

    /// <summary>
    /// Scroll speed of every strip, in local units per second.
    /// </summary>
    private float bannerSpeed = 5f;
    // Start is called before the first frame update
    void Start()
    {
        // Both children must exist, because Find returns null when a name is missing and reading
        // position would then throw.
        finalLineRight = this.transform.Find("RightLimit").position;
        finalLineLeft = this.transform.Find("LeftLimit").position;
        
        // Direction from LeftLimit to RightLimit on the ground plane, with X and Z packed into x
        // and y, then turned a quarter turn as (-y, x).
        Vector2 perpendicularVector = new Vector2(finalLineRight.x - finalLineLeft.x, finalLineRight.z - finalLineLeft.z);
        perpendicularVector = new Vector2(-perpendicularVector.y, perpendicularVector.x); // Vecteur perpendiculaire
        perpendicularVector = new Vector2(perpendicularVector.x + finalLineLeft.x, perpendicularVector.y + finalLineLeft.z); // Position vecteur perpendiculaire au centre

        // LeftLimit is added in the step above and subtracted here, so the two cancel and the
        // segment equals the turned direction: limits at (0,0,0) and (4,0,0) give (4,0), then
        // (0,4), then a normalised (0,1).
        finalLineSegment.x = perpendicularVector.x - finalLineLeft.x;
        finalLineSegment.y = perpendicularVector.y - finalLineLeft.z;
        finalLineNormalised = Vector2.Normalize(finalLineSegment);

        // Must run after the limits are read, and before the loop below, which hides the banner it
        // assigns.
        SetBanner();

        // Adds one PlayerScore per player's car to GameData.Instance.playersData. This happens
        // only when a NetworkManager exists. The cars are read instead of the connected-client
        // list, which only the server may read.
        if (NetworkManager.Singleton != null)
        {
            foreach (CarData car in FindObjectsByType<CarData>(FindObjectsSortMode.None))
            {
                GameObject player = car.gameObject;
                GameData.PlayerScore newPlayerScore = new GameData.PlayerScore();
                newPlayerScore.playerObject = player;
                newPlayerScore.clientId = car.NetworkObject.OwnerClientId;
                
                GameData.Instance.playersData.Add(newPlayerScore);
                // Hides the banner as soon as one car is registered; it stays hidden until
                // SetCanPassFinalLine shows it. With no car found, it keeps its scene state.
                banner.SetActive(false);
            }
        }
        else
        {
            // Reached only without a NetworkManager; no score is added and the banner is not
            // hidden.
            Debug.Log("<color=red>No players on the scene!</color>");
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Strips scroll every frame, even while the banner is hidden, along the same axis that
        // SetBanner used to lay them out.
        if (isZDifferent)
        {
            MoveBannerInZ();
        }
        else
        {
            MoveBanner();
        }
    }

    void SetBanner()
    {
        // Every child named in this method has to exist under Banner.
        banner = this.transform.Find("Banner").gameObject;

        // Banner position
        Vector3 position = (finalLineRight + finalLineLeft) / 2;
        // The banner centre sits 10 units above the midpoint of the limits; the borders get the
        // same lift.
        position.y += 10;
        banner.transform.Find("Background").transform.position = position;
        banner.transform.Find("Mask").transform.position = position;
        banner.transform.Find("FinishText").transform.position = position;

        // In the Z layout, LeftBorder goes to RightLimit and RightBorder goes to LeftLimit.
        if (isZDifferent)
        {
            banner.transform.Find("LeftBorder").transform.position = finalLineRight + new Vector3(0, 10, 0);
            banner.transform.Find("RightBorder").transform.position = finalLineLeft + new Vector3(0, 10, 0);
        }
        else
        {
            banner.transform.Find("LeftBorder").transform.position = finalLineLeft + new Vector3(0, 10, 0);
            banner.transform.Find("RightBorder").transform.position = finalLineRight + new Vector3(0, 10, 0);
        }
        
        Vector2 borderSize = banner.transform.Find("LeftBorder").transform.GetComponent<SpriteRenderer>().size;
        Vector2 borderScale = banner.transform.Find("LeftBorder").transform.localScale;

        Vector2 bannerBackgroundSize = banner.transform.Find("Background").GetComponent<SpriteRenderer>().size;

        scrollBannerSize = banner.transform.Find("TopScrollingPart").GetComponent<SpriteRenderer>().size;

        // Scrolling Banner Position
        banner.transform.Find("TopScrollingPart").transform.position = position + new Vector3(0, bannerBackgroundSize.y / 2f + scrollBannerSize.y / 2f, 0);
        // Mirrors the top strip below the background: with a background 2 high and strips 0.5
        // high, the centres sit 1.25 above and below the banner centre, edges touching.
        banner.transform.Find("BottomScrollingPart").transform.position = position + new Vector3(0, -bannerBackgroundSize.y / 2f - scrollBannerSize.y / 2f, 0);

        // The second and third strips start one and one and a half strip widths behind the first,
        // top strips toward negative and bottom strips toward positive along the layout's axis, so
        // they trail the first strip as it scrolls.
        if (isZDifferent)
        {
            banner.transform.Find("TopScrollingPart2").transform.position = position + new Vector3(0, bannerBackgroundSize.y / 2f + scrollBannerSize.y / 2f, -scrollBannerSize.x);
            banner.transform.Find("BottomScrollingPart2").transform.position = position + new Vector3(0, -bannerBackgroundSize.y / 2f - scrollBannerSize.y / 2f, scrollBannerSize.x);
            banner.transform.Find("TopScrollingPart3").transform.position = position + new Vector3(0, bannerBackgroundSize.y / 2f + scrollBannerSize.y / 2f, -scrollBannerSize.x * 1.5f);
            banner.transform.Find("BottomScrollingPart3").transform.position = position + new Vector3(0, -bannerBackgroundSize.y / 2f - scrollBannerSize.y / 2f, scrollBannerSize.x * 1.5f);    
        }
        else
        {
            banner.transform.Find("TopScrollingPart2").transform.position = position + new Vector3(-scrollBannerSize.x, bannerBackgroundSize.y / 2f + scrollBannerSize.y / 2f, 0);
            banner.transform.Find("BottomScrollingPart2").transform.position = position + new Vector3(scrollBannerSize.x, -bannerBackgroundSize.y / 2f - scrollBannerSize.y / 2f, 0);
            banner.transform.Find("TopScrollingPart3").transform.position = position + new Vector3(-scrollBannerSize.x * 1.5f, bannerBackgroundSize.y / 2f + scrollBannerSize.y / 2f, 0);
            banner.transform.Find("BottomScrollingPart3").transform.position = position + new Vector3(scrollBannerSize.x * 1.5f, -bannerBackgroundSize.y / 2f - scrollBannerSize.y / 2f, 0);  
        }
        
        // Scale banner
        float bannerSize = Vector3.Distance(finalLineRight, (finalLineRight + finalLineLeft) / 2);
        // bannerSize is half the distance between the limits, so Background is stretched to the
        // full distance and Mask to half of it: limits 20 apart and a sprite 4 wide give
        // bannerSize 10, a Background x-scale of 5 and a Mask x-scale of 2.5.
        banner.transform.Find("Background").localScale = new Vector3(bannerSize / bannerBackgroundSize.x * 2, 1, 0);
        banner.transform.Find("Mask").localScale = new Vector3(bannerSize / bannerBackgroundSize.x, 1, 0);

        if (flipBanner)
        {
            banner.transform.Find("Background").GetComponent<SpriteRenderer>().flipX = true;
            banner.transform.Find("FinishText").GetComponent<SpriteRenderer>().flipX = true;
            banner.transform.Find("TopScrollingPart").GetComponent<SpriteRenderer>().flipX = true;
            banner.transform.Find("BottomScrollingPart").GetComponent<SpriteRenderer>().flipX = true;
            banner.transform.Find("TopScrollingPart2").GetComponent<SpriteRenderer>().flipX = true;
            banner.transform.Find("BottomScrollingPart2").GetComponent<SpriteRenderer>().flipX = true;
            banner.transform.Find("TopScrollingPart3").GetComponent<SpriteRenderer>().flipX = true;
            banner.transform.Find("BottomScrollingPart3").GetComponent<SpriteRenderer>().flipX = true;
        }
    }

    /// <summary>
    /// Moves the top strips toward positive local X and the bottom strips toward negative local X,
    /// then recycles one strip pair that has passed the right limit.
    /// </summary>
    void MoveBanner()
    {
        // Looked up by name on every call, so the names must match those placed in SetBanner.
        Transform banner1 = banner.transform.Find("TopScrollingPart").transform;
        Transform banner2 = banner.transform.Find("BottomScrollingPart").transform;
        Transform banner3 = banner.transform.Find("TopScrollingPart2").transform;
        Transform banner4 = banner.transform.Find("BottomScrollingPart2").transform;
        Transform banner5 = banner.transform.Find("TopScrollingPart3").transform;
        Transform banner6 = banner.transform.Find("BottomScrollingPart3").transform;

        // The step scales with frame time: at bannerSpeed 5 with 20 ms frames, each strip moves
        // 0.1 units.
        banner1.localPosition += new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner2.localPosition -= new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner3.localPosition += new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner4.localPosition -= new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner5.localPosition += new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner6.localPosition -= new Vector3(bannerSpeed * Time.deltaTime, 0, 0);

        // A top strip has left once its left edge is more than 0.5 beyond RightLimit's world X. It
        // is then put one strip width behind the strip trailing it (1 behind 5, 3 behind 1, 5
        // behind 3), and its bottom partner is put one width beyond that partner's trailing strip.
        // The else-if chain recycles at most one pair per frame.
        if (banner1.position.x - scrollBannerSize.x / 2 > finalLineRight.x + 0.5f)
        {
            banner1.position = new Vector3(banner5.position.x - scrollBannerSize.x, banner1.position.y, banner1.position.z);
            banner2.position = new Vector3(banner6.position.x + scrollBannerSize.x, banner2.position.y, banner2.position.z);
        }
        else if (banner3.position.x - scrollBannerSize.x / 2 > finalLineRight.x + 0.5f)
        {
            banner3.position = new Vector3(banner1.position.x - scrollBannerSize.x, banner3.position.y, banner3.position.z);
            banner4.position = new Vector3(banner2.position.x + scrollBannerSize.x, banner4.position.y, banner4.position.z);
        }
        else if (banner5.position.x - scrollBannerSize.x / 2 > finalLineRight.x + 0.5f)
        {
            banner5.position = new Vector3(banner3.position.x - scrollBannerSize.x, banner5.position.y, banner5.position.z);
            banner6.position = new Vector3(banner4.position.x + scrollBannerSize.x, banner6.position.y, banner6.position.z);
        }
    }

    /// <summary>
    /// Same cycle as MoveBanner with the directions reversed: top strips move toward negative local
    /// X and bottom strips toward positive, while recycling compares world Z with RightLimit's Z
    /// and rewrites only Z.
    /// </summary>
    void MoveBannerInZ()
    {
        Transform banner1 = banner.transform.Find("TopScrollingPart").transform;
        Transform banner2 = banner.transform.Find("BottomScrollingPart").transform;
        Transform banner3 = banner.transform.Find("TopScrollingPart2").transform;
        Transform banner4 = banner.transform.Find("BottomScrollingPart2").transform;
        Transform banner5 = banner.transform.Find("TopScrollingPart3").transform;
        Transform banner6 = banner.transform.Find("BottomScrollingPart3").transform;

        banner1.localPosition -= new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner2.localPosition += new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner3.localPosition -= new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner4.localPosition += new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner5.localPosition -= new Vector3(bannerSpeed * Time.deltaTime, 0, 0);
        banner6.localPosition += new Vector3(bannerSpeed * Time.deltaTime, 0, 0);

        if (banner1.position.z - scrollBannerSize.x / 2 > finalLineRight.z + 0.5f)
        {
            banner1.position = new Vector3(banner1.position.x, banner1.position.y, banner5.position.z - scrollBannerSize.x);
            banner2.position = new Vector3(banner2.position.x, banner2.position.y, banner6.position.z + scrollBannerSize.x);
        }
        else if (banner3.position.z - scrollBannerSize.x / 2 > finalLineRight.z + 0.5f)
        {
            banner3.position = new Vector3(banner3.position.x, banner3.position.y, banner1.position.z - scrollBannerSize.x);
            banner4.position = new Vector3(banner4.position.x, banner4.position.y, banner2.position.z + scrollBannerSize.x);
        }
        else if (banner5.position.z - scrollBannerSize.x / 2 > finalLineRight.z + 0.5f)
        {
            banner5.position = new Vector3(banner5.position.x, banner5.position.y, banner3.position.z - scrollBannerSize.x);
            banner6.position = new Vector3(banner6.position.x, banner6.position.y, banner4.position.z + scrollBannerSize.x);
        }
    }

    /// <summary>
    /// Returns the serialized value until SetCanPassFinalLine first changes it.
    /// </summary>
    public bool GetCanPassFinalLine() {return canPassFinalLine;}
    public void SetCanPassFinalLine(bool _canPass, CarData m_carData)
    {
        canPassFinalLine = _canPass;

        // The banner shows only on the last lap outside Survival: with totalLapCount 3, a lapCount
        // of 2 or more shows it. The && stops at a false _canPass, so m_carData is then never
        // read.
        if (_canPass && m_carData.lapCount >= GameData.Instance.totalLapCount - 1 && GamemodeManager.Instance.modeName != "Survival")
        {
            banner.SetActive(true);
        }
        else
        {
            banner.SetActive(false);
        }
    }
}
