# Turns aapt's R.java into the C# Resource ids: aapt-resource.py <aapt -J dir> <output .cs>
import glob, os, re, sys

# R inner class -> C# nested class, where Xamarin's name is not just the capitalized one.
CLASSES = {'attr': 'Attribute', 'anim': 'Animation', 'bool': 'Boolean', 'dimen': 'Dimension'}
# aapt only takes lower-case file names; these give back the names the 002 code uses.
NAMES = {
    ('drawable', 'longtextentry'): 'LongTextEntry',
    ('layout', 'exibirvideo'): 'ExibirVideo',
    ('layout', 'tabbar'): 'Tabbar',
    ('layout', 'toolbar'): 'Toolbar',
    ('layout', 'youtubeplayer'): 'YouTubePlayer',
}

aapt_dir, output = sys.argv[1], sys.argv[2]
r_java = glob.glob(os.path.join(aapt_dir, '**', 'R.java'), recursive=True)[0]
lines = ['// Generated from aapt\'s R.java by aapt-resource.py.', 'namespace Weldelia.Mobile.Droid {',
         '\tpublic partial class Resource {']
kind = None
for line in open(r_java):
    start = re.match(r'\s*public static final class (\w+) \{', line)
    field = re.match(r'\s*public static final int (\w+)=(0x[0-9a-fA-F]+);', line)
    if start:
        kind = start.group(1)
        if kind != 'styleable':
            lines.append('\t\tpublic partial class %s {' % CLASSES.get(kind, kind[:1].upper() + kind[1:]))
    elif line.strip() == '}' and kind:
        if kind != 'styleable':
            lines.append('\t\t}')
        kind = None
    elif field and kind != 'styleable':
        lines.append('\t\t\tpublic const int %s = %s;' % (NAMES.get((kind, field.group(1)), field.group(1)), field.group(2)))
lines += ['\t}', '}', '']
os.makedirs(os.path.dirname(output) or '.', exist_ok=True)
with open(output, 'w') as f:
    f.write('\n'.join(lines))
