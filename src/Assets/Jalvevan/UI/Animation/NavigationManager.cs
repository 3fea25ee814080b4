/*
 * Keeps a static registry of page GameObjects keyed by title and a stack of visited titles.
 * TransitionTo pushes a title and slides the old page out and the new one in; Back pops a title
 * and slides the other way. Listeners get a callback when a transition starts and again when the
 * incoming slide ends. ShowErrorDialog and DismissErrorDialog swap the current page's whole root
 * hierarchy for one error dialog prefab and back. Pages must be registered before they are
 * navigated to, and the starting page goes in through SetStartingPage.
 */
using Assets.Jalvevan.Util;
using Jalvevan.Util;
using Prime31.ZestKit;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;

namespace Assets.Jalvevan.UI.Animation
{
    public static class NavigationManager
    {
        public delegate void OnTransition(string previousPage, string nextPage, object obj);
        public delegate void OnTransitionComplete(string currentPage);
        /// <summary>
        /// Maps a title to its page. The first GameObject added under a title is kept.
        /// </summary>
        private static Dictionary<String, GameObject> pages = new Dictionary<String, GameObject>();
        /// <summary>
        /// Holds the visited titles; the top entry is the current page.
        /// </summary>
        private static Stack<String> stack = new Stack<String>();

        /// <summary>
        /// Both events start with an empty delegate that is never removed, so Invoke is safe even
        /// after every listener has unsubscribed.
        /// </summary>
        private static event OnTransition onTransition = delegate (String a, String b, object c) { };
        private static event OnTransitionComplete onTransitionComplete = delegate (String a) { };
        static float FadeInDuration = 0.4f;
        static float FadeOutDuration = 0.4f;
        private static object errorDlgLock = new object();
        private static GameObject errorDlg = null;

        /// <summary>
        /// Gates TransitionTo, so a navigation request made while the wait is not done is dropped,
        /// not queued.
        /// </summary>
        private static WaitUntilDuration clickWait = new WaitUntilDuration();

        public static void SetStartingPage(string title, GameObject page)
        {
            AddPage(title, page, true);
            stack.Push(title);
        }

        /// <summary>
        /// A title that is already registered is ignored. A new page is deactivated unless
        /// isVisible is set.
        /// </summary>
        public static void AddPage(string title, GameObject page, bool isVisible = false)
        {
            if (!pages.ContainsKey(title))
            {
                pages.Add(title, page);
                if (!isVisible)
                    disable(page);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException from Peek when no page is on the stack.
        /// </summary>
        public static GameObject GetCurrentPage()
        {
            return pages[stack.Peek()];
        }

        public static void TransitionTo(string title)
        {
            TransitionTo(title, null);
        }

        /// <summary>
        /// An unknown title throws before any page moves or the stack changes. The same title can
        /// be pushed twice in a row.
        /// </summary>
        public static void TransitionTo(string title, object param)
        {
            if (!clickWait.IsWaitDone()) { return; }

            if (!pages.ContainsKey(title))
            {
                throw new ArgumentOutOfRangeException("Invalid page title");
            }

            String oldPage = null;
            if (stack.Count > 0)
            {
                oldPage = stack.Peek();
                fadeOutToLeft(pages[oldPage]);
            }

            GameObject page = pages[title];
            stack.Push(title);

            // Places the incoming page at the x of viewport 1.5, half a screen width right of the
            // camera's view, before it slides.
            page.transform.position = getOffset(false);
            fadeInToLeft(page);

            onTransition.Invoke(oldPage, title, param);
        }

        /// <summary>
        /// Needs at least two entries, so the starting page is never popped. With one entry, Back
        /// does nothing.
        /// </summary>
        public static void Back()
        {
            if (stack.Count < 2) { return; }

            var fromPage = stack.Pop();
            var toPage = stack.Peek();

            fadeOutToRight(pages[fromPage]);

            pages[toPage].transform.position = getOffset(true);
            fadeInToRight(pages[toPage]);
            onTransition.Invoke(fromPage, toPage, null);
        }

        public static void AddTransitionCompleteCallback(OnTransitionComplete onTransition)
        {
            onTransitionComplete += onTransition;
        }

        public static void RemoveTransitionCompleteCallback(OnTransitionComplete onTransition)
        {
            onTransitionComplete -= onTransition;
        }

        public static void AddTransitionCallback(OnTransition onTransition)
        {
            NavigationManager.onTransition += onTransition;
        }

        public static void RemoveTransitionCallback(OnTransition onTransition)
        {
            NavigationManager.onTransition -= onTransition;
        }

        /// <summary>
        /// Converts a viewport x to world x through Camera.main and zeroes y and z. -0.5 is half a
        /// view left of the left edge, and 1.5 is half a view right of the right edge.
        /// </summary>
        static Vector3 getOffset(bool isLeft = false)
        {
            float offset = isLeft ? -.5f : 1.5f;

            Vector3 target = new Vector3(offset, 0, 0);
            return new Vector3(Camera.main.ViewportToWorldPoint(target).x, 0, 0);
        }

        static void disable(GameObject gameObject)
        {
            gameObject.SetActive(false);
        }

        static void fadeInToLeft(GameObject gameObject)
        {
            gameObject.SetActive(true);
            // The completion handler reads stack.Peek() when the slide ends. If another transition
            // pushed in the meantime, listeners get the newer title.
            gameObject.MoveLeft(getOffset().x, FadeInDuration).setCompletionHandler(tw =>
            {
                onTransitionComplete.Invoke(stack.Peek());
            })
            .start();
        }
        static void fadeInToRight(GameObject gameObject)
        {
            gameObject.SetActive(true);
            gameObject.MoveRight(getOffset().x, FadeInDuration).setCompletionHandler(tw =>
            {
                onTransitionComplete.Invoke(stack.Peek());
            })
            .start();
        }

        /// <summary>
        /// Deactivates the outgoing page only after its slide finishes.
        /// </summary>
        static void fadeOutToLeft(GameObject gameObject)
        {
            gameObject
                .MoveLeft(getOffset().x, FadeOutDuration)
                .setCompletionHandler(tw =>
                {
                    gameObject.SetActive(false);
                })
                .start();
        }

        static void fadeOutToRight(GameObject gameObject)
        {
            gameObject
                .MoveRight(getOffset().x, FadeOutDuration)
                .setCompletionHandler(tw => gameObject.SetActive(false))
                .start();
        }

        /// <summary>
        /// The lock and the null check allow at most one dialog at a time. The dialog is skipped
        /// when there is no current page. Deactivating the transform root hides everything under
        /// the page's root.
        /// </summary>
        public static void ShowErrorDialog()
        {
            lock (errorDlgLock)
            {
                if (errorDlg != null || stack.Count == 0)
                {
                    return;
                }

                var root = pages[stack.Peek()].transform.root;
                root.gameObject.SetActive(false);

                errorDlg = Object.Instantiate(Resources.Load<GameObject>("Prefabs/ErrorDialog"));
                TranslationUtil.updateLocalization(errorDlg);
                errorDlg.transform.position = new Vector3(0, 10);
            }
        }

        /// <summary>
        /// Reactivates the root first and then the current page itself, so the page shows even if
        /// it had been deactivated on its own.
        /// </summary>
        public static void DismissErrorDialog()
        {
            lock (errorDlgLock)
            {
                if (errorDlg == null || stack.Count == 0)
                {
                    return;
                }

                errorDlg.SetActive(false);
                Object.Destroy(errorDlg);
                errorDlg = null;

                var page = pages[stack.Peek()];
                var root = page.transform.root;
                root.gameObject.SetActive(true);
                page.SetActive(true);
            }
        }
    }
}
