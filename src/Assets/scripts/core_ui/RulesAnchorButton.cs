/*
 * Holds a rules-screen button's label, an ID and a link position. ScrollToLink looks up the label
 * registered under ID in VisualTextItem.LinkPointsDict and springs the text panel toward it. It
 * does nothing when the ID is absent or its label is null.
 */
using UnityEngine;

public class RulesAnchorButton : MonoBehaviour {
  
	[SerializeField]
	public UILabel 	m_buttonLabel;
	
	[SerializeField]
	public UIButton m_button;
	
	[SerializeField]
	private UIPanel m_textPanel;
	
	// Use this for initialization
	void Awake () {
	}
	
	public Vector3 LinkPosition
	{
		get;
		set;
	}     
    public string SetButtonLabel
    {
        get
        {
            return m_buttonLabel.text;
        }
        set
        {
            m_buttonLabel.text = value;
        }
    }
	
	public int ID
	{
		get;
		set;
	}
	
	private void ScrollToLink()
	{
		UILabel label;
		if (VisualTextItem.LinkPointsDict.TryGetValue(ID, out label))
		{
			if (label!= null)
			{
		        SpringPanel.Begin(m_textPanel.gameObject, 
					new Vector3(0, Mathf.Abs(label.transform.localPosition.y+5), 0), 10f);										
			}
		}
	}	
}
