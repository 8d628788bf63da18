/*
 * Builds a segmented gauge of _maxSlot copies of a template block, spaced evenly across this
 * RectTransform's width and coloured by spreading _blockColors over the slots. SetCount then shows
 * the first _count blocks, and the template itself is hidden afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlockGaugeCtrl : MonoBehaviour
{
    public int _maxSlot;
    public GameObject _block;

    private GameObject[] _blockGauge;

    public Color[] _blockColors;

    private RectTransform _rt;

    public int _count;

    void Awake()
    {
        _rt = gameObject.GetComponent<RectTransform>();
        _blockGauge = new GameObject[_maxSlot];

        // Spacing per slot; for example, a width of 300 with 5 slots gives x positions of 0, 60,
        // 120, 180 and 240.
        float block_x = _rt.rect.width / (_maxSlot);
        for (int i = 0; i < _maxSlot; i++)
        {
            GameObject child = GameObject.Instantiate(_block, gameObject.transform);
            RectTransform childRt = child.GetComponent<RectTransform>();

            childRt.anchoredPosition = new Vector3(block_x * i, 0.0f, 0.0f);

            //레이아웃 그룹때문에 2번해준다.
            child = GameObject.Instantiate(_block, gameObject.transform);
            childRt = child.GetComponent<RectTransform>();
            childRt.anchoredPosition3D = new Vector3(block_x * i, 0.0f, 0.0f);

            // Only the second clone of each pair goes into _blockGauge, so SetCount never toggles
            // the first clone.
            _blockGauge[i] = child;

            Image childImage = child.GetComponent<Image>();
            // Integer division maps slots to colours in equal runs; with 3 colours and 6 slots,
            // slots 0–1 use colour 0, 2–3 use colour 1 and 4–5 use colour 2.
            childImage.color = _blockColors[i * _blockColors.Length / _maxSlot];
        }

        SetCount(_count);

        //밖에서는 비활성화 해둬서 여기서 false 처리
        _block.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void SetCount(int count)
    {
        for (int i = 0; i < _maxSlot; i++)
        {
            // A count of zero or less hides every block, and a count of _maxSlot or more shows
            // them all.
            if(i < count)
            {
                _blockGauge[i].SetActive(true);
            }
            else
            {
                _blockGauge[i].SetActive(false);
            }
        }
    }
}
