#!/usr/bin/env python3
"""Checks Lang/en.txt against the code: every string literal passed to Dic.Get is a key,
every key is used, and where the text is a String.Format format its {n} are within the
call's arguments. Run from anywhere; exits 1 on a problem."""
import re, sys, pathlib
here = pathlib.Path(__file__).resolve().parent
root = here.parents[2]
table = dict(l.split('=', 1) for l in (here / 'en.txt').read_text(encoding='utf-8').splitlines() if '=' in l)
used, nargs = set(), {}
for f in list(root.glob('002_PokerGame/src/**/*.cs')) + list(root.glob('001_Benchmark/src/**/*.cs')):
    if {'bin', 'obj'} & set(f.parts):
        continue
    t = f.read_text(encoding='utf-8-sig')
    for m in re.finditer(r'Dic\.Get\(([^;]*?)\)', t):
        keys = re.findall(r'"([^"]*)"', m.group(1))
        used.update(keys)
        if re.search(r'[Ff]ormat\(\s*$', t[max(0, m.start() - 20):m.start()]):
            depth, n, j = 1, 0, m.end()
            while depth and j < len(t):
                c = t[j]
                depth += c in '([{'
                depth -= c in ')]}'
                n += c == ',' and depth == 1
                j += 1
        else:
            n = 0
        for k in keys:
            nargs[k] = min(n, nargs.get(k, n))
bad = [f'missing: {k}' for k in sorted(used - table.keys())]
bad += [f'unused: {k}' for k in sorted(table.keys() - used)]
for k, v in table.items():
    top = max(map(int, re.findall(r'\{(\d+)', v)), default=-1)
    if top >= nargs.get(k, 0):
        bad.append(f'placeholder {{{top}}} beyond the arguments: {k}')
print('\n'.join(bad) or f'{len(used)} keys, all present')
sys.exit(1 if bad else 0)
