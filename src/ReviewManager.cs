using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

namespace JinjaW {
  public static class ReviewManager {
    public static void AskReview() {
    }
  }
}
