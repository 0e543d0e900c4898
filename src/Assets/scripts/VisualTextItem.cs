/*
 * Builds a scrollable rules page at startup from formatted XML items: each item becomes a label,
 * optionally with an image above it or a side card image, and all of them are parented under this
 * object. Awake loads the items, clears the static anchor table, generates every element in order,
 * then repositions the UITable one second later. Items marked as anchors are registered in
 * LinkPointsDict with sequential IDs and each gets a matching button in the anchor panel. Each
 * frame, Update eases the camera toward a requested anchor and checks the button of the last
 * anchor scrolled past.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using sanjuan;

public class VisualTextItem : MonoBehaviour
{
    /// <summary>
    /// Prefix for generated object names. A five-digit counter is appended, so names sort
    /// alphabetically in creation order.
    /// </summary>
    private const string ELEMENT_NAME = "RulesElement_";
	
    [SerializeField]
    private string m_xmlFile;
	
    [SerializeField]
    private HeaderStyle m_h1;
    [SerializeField]
    private HeaderStyle m_h2;
    [SerializeField]
    private HeaderStyle m_h3;
    [SerializeField]
    private HeaderStyle m_h4;
    [SerializeField]
    private HeaderStyle m_h5;
    [SerializeField]
    private UILabel m_textMesh;
    [SerializeField]
    private bool m_centerImagePivot;
    [SerializeField]
    private GameObject m_TextWithSideImage;

    [SerializeField]
    private RulesAnchorButton m_anchorButtonPrefab;
    public Transform rulesAnchorButtonsPanel;
    private float yAnchorButtonOff = 170.0f;
    
    /// <summary>
    /// Maps anchor IDs (1, 2, 3… in creation order) to their labels. It is static, so it is shared
    /// by every instance and cleared in each Awake.
    /// </summary>
    private float yTextOffset;
    private float yImageOffset;
    Vector2 m_currentTextMeshSize;
    Camera cam;
    int elementCount;

    private XMLTextData m_xmlTextDataLoader = new XMLTextData();
    private List<XMLFormatedItem> m_currentFormatedTextItems = new List<XMLFormatedItem>();
    
    [SerializeField]
    private BoxCollider m_scrollCollider;
    
    // smooth camera scroll
    float moveToPosY;
    [HideInInspector]
    public bool scrollToAnchor = false;
    /// <summary>
    /// Velocity state carried between frames by Mathf.SmoothDamp in MoveCamToAnchor.
    /// </summary>
    float yVel = 0.3f;

    // Link points of the anchor sections
    public static Dictionary<int, UILabel> LinkPointsDict = new Dictionary<int, UILabel>();
    
    
    public List<UIAtlas> atlasList;
    
    private bool repositeText = false;
    private int repositeCount = 0;
   
    void Awake ()
    {
        m_currentFormatedTextItems = m_xmlTextDataLoader.GetTextItems("FormatedXML/" + m_xmlFile);
        cam = GameObject.FindGameObjectWithTag("ScrollingCam").GetComponent<Camera>();

        // Cleared before generation so anchor IDs restart at 1; GenerateText derives each ID from
        // the current count.
        LinkPointsDict.Clear();
        GenerateFormatedText();

        StartCoroutine(coReposition());
    }
    
    IEnumerator coReposition()
    {
        // The table is repositioned only after a one-second delay, once the generated widgets
        // exist.
        yield return new WaitForSeconds(1.0f);
        gameObject.GetComponent<UITable>().Reposition();
    }
    
    private void ScrollCamToPos(int id)
    {
        UILabel linkPoint;
        if (LinkPointsDict.TryGetValue(id, out linkPoint))
        {
            // Stores the label's world y as the target; Update then eases the camera toward it
            // every frame while scrollToAnchor is set.
            moveToPosY = linkPoint.transform.position.y;
            scrollToAnchor = true;
        }
    }

    void GenerateFormatedText()
    {
        foreach (XMLFormatedItem item in m_currentFormatedTextItems)
        {
            GenerateText(item);
        }
    }

    void GenerateAnchorButton(string item, int id, Vector3 pos)
    {
        RulesAnchorButton go = Instantiate(m_anchorButtonPrefab) as RulesAnchorButton;
        // Assigning a parent keeps the world transform, so the local scale is reset to 1
        // afterwards.
        go.transform.parent = rulesAnchorButtonsPanel.transform;
        go.transform.localScale = new Vector3(1, 1, 1);
        // check first checkbox
        if (id == 1)
        {
            go.GetComponent<UICheckbox>().startsChecked = true;
        }
        go.SetButtonLabel = item;
        go.ID = id;

        go.m_buttonLabel.MakePixelPerfect();
        go.m_buttonLabel.MarkAsChanged();
    }
    
    void MoveCamToAnchor()
    {
        // The target is the anchor y minus the orthographic half-height, which places the anchor
        // label at the top edge of the view. The smooth time is 0.25 s.
        float newPosY = Mathf.SmoothDamp(cam.transform.position.y, moveToPosY - cam.orthographicSize, ref yVel, 0.25f);
        cam.transform.position = new Vector3(cam.transform.position.x, newPosY, cam.transform.position.z);
    }

    /// <summary>
    /// Counts the non-null anchors whose label depth (|y| minus 100) is less than the parent's |y|.
    /// Because IDs are 1..n in creation order, the count doubles as an ID. For example, with the
    /// parent at y 900 and anchors at 0, -500 and -1200, the checks give -100 &lt; 900 and 400 &lt;
    /// 900 but not 1100, so the result is 2.
    /// </summary>
    int IsPanelInLinkArea()
    {
        int success = 0;
        int checks = 0;
        foreach (UILabel pos in LinkPointsDict.Values)
        {
            if (pos == null)
            {
                continue;
            }
            checks++;
            if (Mathf.Abs(transform.parent.transform.localPosition.y) > Mathf.Abs(pos.transform.localPosition.y) - 100.0f)
            {
                success++;
            }
        }
        return success;
    }

    void SwitchLinkCheckboxes(int id)
    {
        // Zero means no anchor has been reached yet, and no checkbox is changed.
        if (id != 0)
        {
            foreach (Transform listItem in rulesAnchorButtonsPanel.transform)
            {
                RulesAnchorButton anchor = listItem.GetComponent<RulesAnchorButton>();
                if (id == anchor.ID)
                {
                    listItem.GetComponent<UICheckbox>().isChecked = true;
                }
            }
        }
    }

    void Update()
    {
        if (scrollToAnchor)
        {
            MoveCamToAnchor();
        }

        // switch the anchor checkboxes while scrolling
        SwitchLinkCheckboxes(IsPanelInLinkArea());
    }

    void GenerateImage(XMLFormatedItem item)
    {
        if (item.image.name != null && atlasList != null)
        {
            string imageName = item.image.name;
            // A "{0}" placeholder is filled with the two-letter language code, so "rules_{0}"
            // becomes "rules_de" when the language is German.
            if (item.image.name.Contains("{0}"))
            {
                imageName = string.Format(imageName, Tr.getLanguage2LetterCode());
            }
            // auto find atlas with texture		
            UIAtlas atlasRef = atlasList.Where(a => a.GetListOfSprites().Contains(imageName)).FirstOrDefault();
            if (atlasRef == null)
            {
                Debug.LogWarning("No texture with name " + imageName + " found in atlases");
                return;
            }
            UISprite go = NGUITools.AddSprite(gameObject, atlasRef, imageName);
            
            Vector3 v = go.transform.localPosition;
            // Puts the image at z -5.
            v.z = -5;
            go.transform.localPosition = v;
            
            if (!m_centerImagePivot)
            {
                go.pivot = UIWidget.Pivot.TopLeft;
            }
            else
            {
                go.pivot = UIWidget.Pivot.Center;      
            }
            go.spriteName = imageName;
            go.MakePixelPerfect();
            go.MarkAsChanged();
            
            elementCount++;
            // For example, a counter value of 7 gives "RulesElement_00007".
            go.name = ELEMENT_NAME + elementCount.ToString().PadLeft(5, '0');
        }
        else
        {
            // Reached when the image name is null or atlasList is null.
            Debug.LogWarning("No image with the name " + item.image.name + " found under Resources/Images/");
        }
    }

    void GenerateText(XMLFormatedItem item)
    {
        UILabel newText = null;

        if (!item.image.sideImage)
        {
            // Any image is created and numbered before the label, so it takes the lower element
            // number and sorts first.
            newText = GenerateTextImageAbove(item, newText);
            FormatText(ref newText, item);
            newText.transform.parent = transform;
        }
        else
        {
            newText = GenerateTextImageSide(item, newText);
            FormatText(ref newText, item);
            // For side images, the label's parent object is the one moved under this transform,
            // and later named and scaled.
            newText.transform.parent.transform.parent = transform;

        }
        elementCount++;
        string newName = ELEMENT_NAME + elementCount.ToString().PadLeft(5, '0');
       
        if (!item.image.sideImage)
        {
            newText.name = newName;
            newText.MakePixelPerfect();
            newText.MarkAsChanged();
        }

        else
        {
            newText.transform.parent.gameObject.name = newName;
            newText.transform.parent.transform.localScale = new Vector3(1, 1, 1);
            newText.transform.parent.gameObject.GetComponentInChildren<UILabel>().MakePixelPerfect();
            newText.transform.parent.gameObject.GetComponentInChildren<UISprite>().MakePixelPerfect();     
        }
        
        if (item.isAnchor)
        {
            // IDs run 1, 2, 3… in generation order because the dictionary was emptied in Awake.
            int ID = LinkPointsDict.Count + 1;
            LinkPointsDict.Add(ID, newText);
            string buttonLabel = translate(item.header.text);
            // The button label is the translated header with line-break markers removed.
            buttonLabel = buttonLabel.Replace("[br]", string.Empty);
            GenerateAnchorButton(buttonLabel, ID, newText.transform.localPosition);
        }
    }

    void FormatText(ref UILabel newText, XMLFormatedItem item)
    {
        newText.text = item.header.text;
        // Applies the header's maximum width as the label's line width.
        newText.lineWidth = item.header.hMaxWidth;

        HeaderStyle headerStyle = GetHeaderStyle(item.header.hSize);
        if (headerStyle != null)
        {
            newText.font = headerStyle.m_Font;
            newText.color = headerStyle.m_FontColor;
            newText.effectColor = headerStyle.m_FontColor;
        }
        else
        {
            // An unknown header size is logged, and the label keeps the prefab's font and colour.
            Debug.LogError("No header size defined in " + m_xmlFile + ".xml!");
        }

        //translate text
        newText.text = translate(newText.text);
        
        // Raw newlines from the XML become spaces; only "[br]" markers become real line breaks.
        // This runs after translation, so the markers still split the text into separately
        // translated pieces.
        newText.text = newText.text.Replace("\n", " ");
        newText.text = newText.text.Replace("[br]", "\n");
    }

    string translate(string text)
    {
        string newText = "";
        // Because the pattern has a capturing group, Split keeps the bracketed tokens. For
        // example, "Draw a card[br]Then build" gives "Draw a card", "[br]" and "Then build".
        string[] words = System.Text.RegularExpressions.Regex.Split(text, "(\\[[^]]+\\])");
        foreach (string w in words)
        {
            // Split yields empty pieces when a token starts or ends the text; these are skipped.
            if (w == null || w.Length == 0)
            {
                continue;
            }

            // Bracketed tokens pass through untranslated; every other piece goes through Tr._.
            if (w[0] == '[')
            {
                newText += w;
            }
            else
            {
                newText += Tr._(w);
            }
        }
        return newText;
    }

    UILabel GenerateTextImageAbove(XMLFormatedItem item, UILabel newText)
    {
        // An image is made only for a non-empty name; GenerateImage also guards against null
        // names.
        if (item.image.name != string.Empty && item.image.name != null)
        {
            GenerateImage(item);
        }
        //text generation
        newText = Instantiate(m_textMesh) as UILabel;
        return newText;
    }

    UILabel GenerateTextImageSide(XMLFormatedItem item, UILabel newText)
    {
        UISprite newTex;
        GameObject newSideImage;

        newSideImage = Instantiate(m_TextWithSideImage) as GameObject;

        // When the side prefab holds CardDetails, the image name is taken to be a card type.
        var cardDetails = newSideImage.GetComponentInAllChildren<CardDetails>();
        if (cardDetails != null)
        {
            // Capitalises the first letter, so "chapel" becomes "Chapel". An empty name throws
            // here, and Enum.Parse throws if no CardDefinition.Type member matches.
            string cardname = char.ToUpper(item.image.name[0]) + item.image.name.Substring(1);
            CardDefinition.Type type = (CardDefinition.Type)System.Enum.Parse(typeof(CardDefinition.Type), cardname);
            var cardFactory = new sanjuan.CardFactory();
            cardDetails.card = cardFactory.create(type);

            cardDetails.ignoreSelectionState = true;
            // Turns off the colliders found by enumComponentsDeep, so the displayed card does not
            // react to clicks.
            foreach (var bc in cardDetails.gameObject.enumComponentsDeep<BoxCollider>())
            {
                bc.enabled = false;
            }
        }

        newText = newSideImage.GetComponentInChildren<UILabel>();
        newTex = newSideImage.GetComponentInChildren<UISprite>();

        //if image is in list
        UIAtlas atlasRef = atlasList.Where(a => a.GetListOfSprites().Contains(item.image.name)).FirstOrDefault();
        if (atlasRef == null)
        {
            Debug.LogWarning("No texture with name " + item.image.name + " found in atlases");
        }
        else
        {
            newTex.spriteName = item.image.name;
        }
        return newText;
    }
    
    HeaderStyle GetHeaderStyle(HeaderSize hSize)
    {
        switch (hSize)
        {
            case HeaderSize.H1:
                return m_h1;
            case HeaderSize.H2:
                return m_h2;
            case HeaderSize.H3:
                return m_h3;
            case HeaderSize.H4:
                return m_h4;
            case HeaderSize.H5:
                return m_h5;
        }
        // Any value other than H1–H5 returns null, which FormatText reports as an error.
        return null;
    }

    /// <summary>
    /// Appends a sample item to the loaded list, serialises the whole list, and overwrites
    /// TestManual.xml under the data path.
    /// </summary>
    void TestSave()
    {
        var item = new XMLFormatedItem();
        item.header.text = "test";
        item.header.hSize = HeaderSize.H1;
        item.header.hAlign = TextAlignment.Left;
        item.header.hMaxWidth = 200;
        item.isAnchor = true;
        item.image.name = "test.png";
        item.image.sideImage = false;

        m_currentFormatedTextItems.Add(item);

        string xml = XMLTextData.Serialize(m_currentFormatedTextItems);
        Debug.Log("Writing: ");
        Debug.Log(xml);
        System.IO.File.WriteAllText(Application.dataPath + "/TestManual.xml", xml);
    }
}
