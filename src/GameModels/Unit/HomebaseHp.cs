/*
 * Shows a unit's current and maximum HP as text, refreshed every frame once the unit reports it is
 * initialized, and blank before that. If the text's world x scale is negative on the first
 * initialized frame, its local x scale is set to -1 once. This mirrors it back so that it reads
 * correctly.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace GameModels.Unit
{
    public class HomebaseHp : MonoBehaviour
    {
        [SerializeField] private UnitCore _unitCore;

        [SerializeField] private Canvas _canvas;

        [SerializeField] private TextMeshProUGUI _text;

        [SerializeField] private RectTransform _transform;

        private bool _initialized = false;
        private bool _knockdown = false;
        void Awake()
        {
            _text.text = "";
        }

        void Update()
        {
            if (_unitCore.IsInitialized)
            {
                // Checked only until the first flip, so the adjustment happens at most once.
                if (!_initialized && _transform.lossyScale.x < 0f)
                {
                    _transform.localScale = new Vector3(-1, 1, 1);
                    _initialized = true;
                }
                _text.text = (new StringBuilder())
                            .Append(_unitCore.HealthManager.CurrentHP)
                            .Append("/")
                            .Append(_unitCore.HealthManager.MaxHP)
                            .ToString();
            }
        }
    }
}
