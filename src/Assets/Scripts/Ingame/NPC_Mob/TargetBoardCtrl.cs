/*
 * Scores arrow hits on a target board. When an arrow enters the trigger, the code finds where the
 * arrow's flight line crosses the board and scores the distance from the board's center against
 * fixed ring radii. The arrow's hit count multiplies the added score. The arrow either sticks in
 * the board or passes through, which shows a broken decal, and the camera shakes in both cases.
 */
using UnityEngine;

public class TargetBoardCtrl : MonoBehaviour
{
    public GameObject _brokenDecal;
    public static float[] _scoreDistance = {
        0.138f, 0.263f, 0.397f, 0.511f, 0.644f };
    // Start is called before the first frame update
    void Start()
    {
        _brokenDecal.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public int GetScoreWithDistance(float distance)
    {
        int base_score = 80;
        // Example: 80 / 5 rings gives 16 points per ring. A distance of 0.2 first fits ring 1, so
        // 80 - 16 = 64, returned as 640. A distance beyond 0.644 keeps the fallback 5, returned as
        // 50.
        int value_score = base_score / _scoreDistance.Length;
        int score = 5;
        for (int i = 0; i < _scoreDistance.Length; i++)
        {
            if (distance <= _scoreDistance[i])
            {
                score = base_score - (value_score * i);
                break;
            }
        }
        return score * 10;
    }


    public void OnTriggerEnter(Collider coll)
    {
        if (coll.gameObject.tag.Equals("ARROW"))
        {
            ArrowCtrl arrow = coll.gameObject.GetComponent<ArrowCtrl>();
            // The hit count rises before scoring, so this board counts in the multiplier.
            arrow.AddHitCount();
            // 월드에서 표적판과 날아오는 화살표의 교차 좌표 구함
            Vector3 addVec = new Vector3(1, 0, 0);
            // A unit X axis turned to the board's yaw gives a horizontal line across the board
            // face.
            addVec = MyUtil.RotateVectorYAngle(addVec, transform.rotation.eulerAngles.y - 180);
            Vector3 colPos = MyUtil.GetIntersection(arrow.GetStartPoint(), arrow.GetCurrentPosition(), transform.position, transform.position + addVec);

            float dist = Vector3.Distance(colPos, transform.position);

            int score = GetScoreWithDistance(dist);
            InGameMgr.instance.AddModeScore(score * arrow.GetHitCount(), true);
            TargetRangeMgr.instance.CreateScore(transform.position + (new Vector3(0f, 1f, 0.5f)), score, arrow.GetHitCount());

            // Once the penetration limit is reached, the arrow is fixed to the board and parented
            // to it. Otherwise it flies on, and the single decal moves to this latest hit.
            if (arrow.IsMaxWithAddPenetrateCount())
            {
                arrow.HoldToCollisionPosition();
                arrow.ChangePositionToTargetBox(this.transform.position, transform.rotation.eulerAngles.y);

                coll.gameObject.transform.SetParent(this.transform);
                InGameMgr.instance.DistroyLiveArrow(coll.gameObject, false);
                SoundMgr.Instance.PlayFX(10005, 1.0f);
            }
            else
            {
                //폭파 데칼올리기
                _brokenDecal.SetActive(true);
                _brokenDecal.transform.position = colPos;
                SoundMgr.Instance.PlayFX(10003, 1.0f);
            }
            InGameMgr.instance._cameraMgr.SetShake(0.2f, 8, 0.008f, CameraMgr.ShakePattern.Mix, CameraMgr.ShakeDecreaseType.Sin);
        }
        else
        {

        }
    }
}
