/*
 * Shows a star-rating prompt and decides when it may appear again. IsOpenPopup allows it when the
 * user has not reviewed and more than 7 days have passed since it was last shown; after more than
 * 63 days it first clears the reviewed mark. Opening the modal records the time, and a five-star
 * submit sets the reviewed mark and opens the store page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    public class ModalReview : GNUIModal
    {
        [SerializeField] private Button[] stars;
        [SerializeField] private Sprite defaultSprite;
        [SerializeField] private Sprite pressedSprite;

        private int starNum;
        /// <summary>
        /// Both intervals are in seconds: 7 days is 604800 and 63 days is 5443200. They are
        /// compared with the difference of two epoch-second timestamps.
        /// </summary>
        private const double interval = 7 * 24 * 3600; // 7日
        private const double resetInterval = 63 * 24 * 3600; //63日

        void Awake()
        {
            UserDataManager.Instance.UserLocal.LastPopupReviewAt = TimeUtil.SecondsSinceEpoch;
            UserDataManager.Instance.SaveUserLocalData();
        }

        public static bool IsOpenPopup()
        {
            var subTime = TimeUtil.SecondsSinceEpoch - UserDataManager.Instance.UserLocal.LastPopupReviewAt;

            if (subTime > resetInterval)
            {
                UserDataManager.Instance.UserLocal.IsReviewed = false;
                UserDataManager.Instance.SaveUserLocalData();
            }

            return !UserDataManager.Instance.UserLocal.IsReviewed && subTime > interval;
        }

        public override void Init()
        {
            base.Init();
            starNum = 0;
        }

        /// <summary>
        /// Buttons with an index below star get the pressed sprite. For example, OnReview(3) with
        /// five buttons marks indices 0 to 2 and leaves 3 and 4 in the default sprite.
        /// </summary>
        public void OnReview(int star)
        {
            starNum = star;
            for (int i = 0; i < stars.Length; i++)
            {
                if (i < star)
                {
                    stars[i].image.sprite = pressedSprite;
                    continue;
                }

                stars[i].image.sprite = defaultSprite;
            }
        }

        public void OnSubmit()
        {
            var data = new ReviewAnalyticsData { star = starNum };
            AnalyticsHelper.PushData(data, false);

            // Only five stars sets the reviewed mark. A lower rating leaves IsReviewed false, so
            // IsOpenPopup allows the prompt again after 7 more days.
            if (starNum == 5)
            {
                UserDataManager.Instance.UserLocal.IsReviewed = true;
                UserDataManager.Instance.SaveUserLocalData();

                Hide();
                DeviceUtil.OpenStoreUrl();
                return;
            }

            GlobalSceneManager.ShowConfirmModal(MasterDataManager.Instance.I18N("REVIEW_THANK_YOU_MESSAGE"), () =>
            {
                Hide();
            }, true);
        }

        public void OnCancel()
        {
            Hide();
        }
    }
}
