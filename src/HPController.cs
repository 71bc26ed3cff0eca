/*
 * Animates an HP bar's width toward the current share of maximum HP and shows the HP number and a
 * name. SetupHP must run first so that max is set.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HPController : MonoBehaviour
{
    public Text hpNum;
    public Text nameLabel;
    public GameObject bar;
    private int max;
    // Use this for initialization
    void Start()
    {
    }

    public void SetupHP(int _max)
    {
        max = _max;
        var rect = bar.GetComponent<RectTransform>();
        // Starting at zero width lets the first update animate the bar filling to full.
        rect.sizeDelta = new Vector2(0, GetComponent<RectTransform>().sizeDelta.y);
        UpdateHP(_max);
    }

    public void UpdateHP(int hp)
    {
        var maxWidth = GetComponent<RectTransform>().sizeDelta.x;
        var height = GetComponent<RectTransform>().sizeDelta.y;
        hpNum.text = hp.ToString();
        hpNum.gameObject.GetComponent<AdjustRectWithText>().CheckBound(false);
        var rectEnemy = bar.GetComponent<RectTransform>();
        // With a width of 200, hp 30 and max 120, the bar tweens to 50 wide.
        DOTween.To(() => rectEnemy.sizeDelta,
                size => rectEnemy.sizeDelta = size,
                new Vector2(maxWidth * hp / max, height), GameManager.TimePer16Beat * 2)
            .SetEase(Ease.OutCubic);
    }

    public void SetupName(string name)
    {
        nameLabel.text = name;
    }
}
