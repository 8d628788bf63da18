using UnityEngine;

//----------------------------------------
//  ReviewPopupCtrl: asks for a rating in the store, or feedback by mail
//----------------------------------------
public class ReviewPopupCtrl : MonoBehaviour
{
    public GameObject _ratingPopup;
    public GameObject _feedbackPopup;
    public string _storeURL = "market://details?id=com.archery.game";

    bool _complete;

    public bool GetReviewPopupComplete()
    {
        return _complete;
    }

    public void SetActiveRatingPopup(bool active)
    {
        _complete = false;
        _ratingPopup.SetActive(active);
    }

    public void SetActiveFeedbackPopup(bool active)
    {
        _complete = false;
        _feedbackPopup.SetActive(active);
    }

    // opens the store page; false when there is none to open
    public bool GoRateGame()
    {
        if (string.IsNullOrEmpty(_storeURL))
        {
            return false;
        }
        Application.OpenURL(_storeURL);
        _complete = true;
        return true;
    }

    public void GoSendFeedback()
    {
        MyUtil.GoFeedbackEMail(0);
        _complete = true;
    }
}
