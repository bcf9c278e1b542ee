/*
 * Plays show and hide animations on the panel's Animator and, once the hide animation has
 * finished, asks GameMainController to hide the panel.
 */
using AssemblyCSharp.Api;
using UnityEngine;

namespace AssemblyCSharp
{
    public class TipsPanel : MonoBehaviour
    {

        private GameMainController gameBehavior;

        private Animator animator;

        private AnimatorStateInfo info;

        /// <summary>
        /// Hashed with the layer prefix because Update compares them against fullPathHash.
        /// </summary>
        private int animHideHash = Animator.StringToHash("Base Layer.TipsPanelHide");
        private int animShowHash = Animator.StringToHash("Base Layer.TipsPanelShow");

        void OnEnable()
        {
            gameBehavior = Camera.main.GetComponent<GameMainController>();
            animator = GetComponent<Animator>();
        }

        void Update()
        {
            info = animator.GetCurrentAnimatorStateInfo(0);

            // normalizedTime reaches 1 at the end of the first pass through the hide state, and
            // this check repeats every frame while that state remains current.
            if (info.fullPathHash == animHideHash && info.normalizedTime >= 1.0f)
            {
                gameBehavior.HideTipsPanel();
            }
        }

        public void ShowTipsPanel()
        {
            animator.CrossFade(animShowHash, 0.2f);
        }

        public void HideTipsPanel()
        {
            animator.CrossFade(animHideHash, 0.2f);
        }
    }
}
