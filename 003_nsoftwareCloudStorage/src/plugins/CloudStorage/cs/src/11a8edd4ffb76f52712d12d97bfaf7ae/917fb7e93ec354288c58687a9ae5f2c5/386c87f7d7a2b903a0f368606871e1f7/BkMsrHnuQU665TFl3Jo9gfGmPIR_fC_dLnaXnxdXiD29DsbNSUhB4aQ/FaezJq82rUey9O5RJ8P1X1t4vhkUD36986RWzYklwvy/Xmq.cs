/*
 * Keeps a set of received packet numbers as disjoint inclusive ranges in a doubly linked list from
 * lowest to highest, where each XmX holds a low end a, a high end ppu, its lower neighbour F and
 * its higher neighbour R. c() adds one number, growing or merging ranges so that neighbours never
 * touch. W(long[]) cuts caller-given spans out of the set by trimming, splitting or dropping
 * ranges. lowest and highest are the two list ends and are both null when the set is empty.
 */
namespace cs220J {
    internal sealed class XmE {
        private XmX lowest = null;
        private XmX highest = null;

        public bool a() {
            return lowest == null;
        }

        /// <summary>
        /// return the range holding the largest packet number that has been received
        /// </summary>
        /// <returns></returns>
        public XmX W() {
            if (a()) return null;
            return highest;
        }

        /// <summary>
        /// get all packet number ranges in ascending order
        /// </summary>
        /// <returns></returns>
        public YtB l() {
            YtB ranges = new YtB();
            for (XmX range = lowest; range != null; range = range.R) {
                ranges.Add(range);
            }
            return ranges;
        }

        /// <summary>
        /// return true if received new packet
        /// </summary>
        /// <param name="packetNumber"></param>
        /// <returns></returns>
        public bool c(long packetNumber) {
            // The first number starts a one-number range that is both ends of the list.
            if (highest == null) {
                highest = new XmX(packetNumber);
                lowest = highest;
                return true;
            }
            XmX created = null;
            XmX next = null;
            // Walks down from the highest range until the number is at least the current range's
            // low end minus one.
            for (XmX range = highest; range != null;) {
                // The number lies below this range with at least one missing number between them,
                // so keep looking lower.
                if (packetNumber < range.a - 1) {
                    range = range.F;
                    continue;
                }
                // The number touches the low end, so the range grows down and then joins the lower
                // neighbour if they now meet. For example, [1,3] and [5,8] plus 4 gives [4,8] and
                // then one range [1,8].
                if (packetNumber == range.a - 1) {
                    range.a--;
                    MergeWithPrevious(range);
                    return true;
                }
                // The number is already recorded, so a duplicate leaves the list unchanged and
                // reports false.
                if (packetNumber >= range.a && packetNumber <= range.ppu) {
                    return false;
                }
                // The number touches the high end, so the range grows up and merges with the
                // higher neighbour if they now meet.
                if (packetNumber == range.ppu + 1) {
                    range.ppu++;
                    MergeWithNext(range);
                    return true;
                }
                // The number is at least two above this range and, because the walk came down past
                // the higher neighbour, at least two below that neighbour. It becomes a new
                // one-number range linked between the two, or the new highest range when there is
                // no higher neighbour.
                created = new XmX(packetNumber);
                next = range.R;
                created.F = range;
                created.R = next;
                range.R = created;
                if (next != null) {
                    next.F = created;
                } else {
                    highest = created;
                }
                return true;
            }
            // The walk ran past the lowest range, so the number is at least two below every range
            // and becomes the new lowest.
            created = new XmX(packetNumber);
            next = lowest;
            created.R = next;
            next.F = created;
            lowest = created;
            return true;
        }

        /// <summary>
        /// remove the given packet number ranges
        /// </summary>
        /// <param name="ranges"></param>
        /// <returns>the removed packet number ranges</returns>
        public YtB W(long[] ranges) {
            // Reads low/high pairs from index 0 while walking the list from lowest, and writes
            // each span it actually removed in the same pair layout. Example: the list [10,20]
            // with the pair (13,15) removes [13,15] and leaves [10,12] and [16,20].
            YtB removed = new YtB();
            XmX range = lowest;
            int index = 0;
            while (range != null && index < ranges.Length) {
                long low = ranges[index];
                long high = ranges[index + 1];
                // The pair starts below this range, so it either misses the range, cuts off its
                // front, or covers the whole range.
                if (low < range.a) {
                    if (high < range.a) {
                        index += 2;
                        continue;
                    }
                    if (high < range.ppu) {
                        removed.Add(range.a);
                        removed.Add(high);
                        range.a = high + 1;
                        index += 2;
                        continue;
                    }
                    // The pair covers the whole range, so the range is dropped while the same pair
                    // is kept, because the pair may also reach higher ranges.
                    removed.Add(range.a);
                    removed.Add(range.ppu);
                    XmX dropped = range;
                    range = range.R;
                    Remove(dropped);
                    continue;
                }
                // The range lies wholly below the pair, so move on to the next higher range.
                if (low > range.ppu) {
                    range = range.R;
                    continue;
                }
                if (high < range.ppu) {
                    if (low == range.a) {
                        removed.Add(range.a);
                        removed.Add(high);
                        range.a = high + 1;
                        index += 2;
                        continue;
                    }
                    // The pair sits strictly inside the range, so the range is split: [a, low-1]
                    // is added as a new lower range and [high+1, ppu] stays in place.
                    removed.Add(low);
                    removed.Add(high);
                    XmX lower = new XmX(range.a, low - 1);
                    range.a = high + 1;
                    InsertBefore(range, lower);
                    index += 2;
                    continue;
                }
                if (low == range.a) {
                    removed.Add(range.a);
                    removed.Add(range.ppu);
                    XmX dropped = range;
                    range = range.R;
                    Remove(dropped);
                    continue;
                } else {
                    // The pair starts inside the range and reaches past its top, so only [a,
                    // low-1] is kept and the walk moves up with the same pair.
                    removed.Add(low);
                    removed.Add(range.ppu);
                    range.ppu = low - 1;
                    range = range.R;
                }
            }
            return removed;
        }

        /// <summary>
        /// Unlinks a range, moving lowest or highest if it was an end, and clears its links so the
        /// removed node holds no stale neighbours.
        /// </summary>
        private void Remove(XmX range) {
            if (lowest == range) lowest = range.R;
            if (highest == range) highest = range.F;
            if (range.F != null) range.F.R = range.R;
            if (range.R != null) range.R.F = range.F;
            range.F = null;
            range.R = null;
        }


        /// <summary>
        /// Links inserted directly below range; highest never changes here because the new node
        /// always has range above it.
        /// </summary>
        private void InsertBefore(XmX range, XmX inserted) {
            if (lowest == range) lowest = inserted;
            inserted.F = range.F;
            inserted.R = range;
            if (range.F != null) range.F.R = inserted;
            range.F = inserted;
        }

        /// <summary>
        /// The lower neighbour absorbs this range and this node is unlinked, so callers must not
        /// use range afterwards.
        /// </summary>
        private void MergeWithPrevious(XmX range) {
            if (range.F != null && range.F.ppu + 1 == range.a) {
                range.F.ppu = range.ppu;
                Remove(range);
            }

        }
        /// <summary>
        /// The higher neighbour absorbs this range and this node is unlinked.
        /// </summary>
        private void MergeWithNext(XmX range) {
            if (range.R != null && range.ppu + 1 == range.R.a) {
                range.R.a = range.a;
                Remove(range);
            }
        }

    }
}
