-- Settings that the player reads at start.
screen_width = 800
screen_height = 480
