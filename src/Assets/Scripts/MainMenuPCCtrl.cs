using UnityEngine;

//----------------------------------------
//  MainMenuPCCtrl: the hero of the main menu
//----------------------------------------
public class MainMenuPCCtrl : MonoBehaviour
{
    public GameObject _underShadow;
    public GameObject _bowString;

    // the hero draws the bow (the over draw animation)
    public void SetDrawFlag(bool draw)
    {
        _bowString.SetActive(draw);
    }

    public void SetActiveUnderShadow(bool active)
    {
        _underShadow.SetActive(active);
    }
}
