#!/usr/bin/env python3
# Writes the placeholder images and silent sounds beside this script (run it from anywhere).
# Image format (Image.cs): gzip of uint16 LE width, uint16 LE height, then one 32-bit pixel per
# position, rows top first, bytes R, G, B, A (straight alpha). The game tints the white shapes.
import gzip, os, struct

HERE = os.path.dirname(os.path.abspath(__file__))
WHITE, CLEAR = (255, 255, 255, 255), (255, 255, 255, 0)  # clear pixels stay white: no dark fringes

def write_image(name, width, height, pixel):
    data = struct.pack('<HH', width, height) + bytes(c for y in range(height) for x in range(width) for c in pixel(x, y))
    with open(os.path.join(HERE, name), 'wb') as f:
        f.write(gzip.compress(data, mtime=0))

# Every texture frame is this white square (or a strip of it, for walls).
write_image('Square.image', 64, 64, lambda x, y: WHITE)
# The mirror: a white line from the bottom-left to the top-right corner (Diagonal turns it for "\").
write_image('Diagonal.image', 64, 64, lambda x, y: WHITE if abs(x + y - 63) <= 3 else CLEAR)

# Font: 256x256, 4 columns x 3 rows of 64x85 cells holding 0-9 . : (TextureFactory.GetCharacter),
# each a 3x5 block glyph of 12-pixel blocks with a clear margin, so pixel (0,0) stays clear.
GLYPHS = ['111101101101111', '010110010010111', '111001111100111', '111001111001111', '101101111001001',
          '111100111001111', '111100111101111', '111001001001001', '111101111101111', '111101111001111',
          '000000000000010', '000010000010000']
def font(x, y):
    column, row = x // 64, int(y / (256 / 3))
    if row > 2:
        return CLEAR
    gx, gy = (x - column * 64 - 14) // 12, (y - int(row * 256 / 3) - 12) // 12
    inside = 0 <= gx < 3 and 0 <= gy < 5
    return WHITE if inside and GLYPHS[row * 4 + column][gy * 3 + gx] == '1' else CLEAR
write_image('Font.image', 256, 256, font)

# The share banner is opened in the current skin's own folder, so each skin has one.
for skin, colour in (('Plain', WHITE), ('Bright', (120, 200, 255, 255))):
    write_image(os.path.join(skin, 'ShareHeader.image'), 64, 16, lambda x, y: colour)

# Sounds: "<DefinedSample>-<rate>.wav", 10 ms of 16-bit mono silence for each rate GLView asks for.
SAMPLES = ['Burn', 'Collision', 'DiagonalCreation', 'DiagonalMarker', 'DiagonalRemoval', 'Evaporate', 'Fizzle',
           'Freeze', 'GoalAchieved', 'ScoreRunOut', 'ScoreWarning', 'StarExtinguished']
for rate, suffix in ((48000, '48k'), (44100, '44.1k')):
    frames = rate // 100
    body = b'WAVE' + b'fmt ' + struct.pack('<IHHIIHH', 16, 1, 1, rate, rate * 2, 2, 16) + b'data' + struct.pack('<I', frames * 2) + bytes(frames * 2)
    for sample in SAMPLES:
        with open(os.path.join(HERE, '%s-%s.wav' % (sample, suffix)), 'wb') as f:
            f.write(b'RIFF' + struct.pack('<I', len(body)) + body)
