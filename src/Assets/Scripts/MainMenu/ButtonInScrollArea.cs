using UnityEngine;

//스크롤영역 버튼 상속하는 클래스
public class ButtonInScrollArea : MonoBehaviour
{
    //현재 이 버튼의 위치를 저장->나중에 ButtonScrollArea가 어떤 버튼을 어디로 보낼지 판단하기위해
    //항상 해당 인덱스에 해당하는 게임오프젝트를 가질 필요가 없음(오브젝트 풀링 느낌으로)
    protected int _buttonIdx;

    //이렇게 해준것은 각각 버튼마다 동작이 다르기 때문
    public virtual void Reset(int changeIdx)
    {

    }

    //각각 버튼마다 현재 스크린센터에서 얼마나 떨어졌는지 판단해서, 달라진 위치를 계산하기 위해
    public virtual void UpdatePositionFromScreenCenter(float offset)
    {

    }

    /// <summary>
    /// Stays 0 unless a subclass assigns it. The base Reset does not change it.
    /// </summary>
    public int GetButtonPositionIdx()
    {
        return _buttonIdx;
    }
}
